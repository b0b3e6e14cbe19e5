/*
 * Lets property grids turn a texture name string into a Texture loaded through TextureManager.
 * Only strings are accepted. An empty name, a load exception or a failed load all give null, and a
 * failed load logs a warning.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using C = Engine.Renderer.RendererNative;

namespace Engine.Renderer
{
    /// <summary>
    /// Type converter that allows store of Engine.Renderer.Texture as a string.
    /// </summary>
    [EditorBrowsable( EditorBrowsableState.Never )]
    public class TextureConverter : TypeConverter
    {
        /// <summary>
        /// This static guard is raised while the failure warning is logged, so a nested conversion
        /// made during that call skips its own warning.
        /// </summary>
        static bool lockInternalWarning;

        public TextureConverter()
            : base()
        { }

        public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
        {
            return ( sourceType == typeof( string ) );
        }

        public override object ConvertFrom( ITypeDescriptorContext context, System.Globalization.CultureInfo culture,
            object value )
        {
            // Values that are not strings are passed to the base converter.
            if ( value.GetType() == typeof( string ) )
            {
                string name = ( string )value;
                if ( !string.IsNullOrEmpty( name ) )
                {
                    Texture texture = null;
                    try
                    {
                        texture = TextureManager.Instance.Load( name );
                    }
                    catch
                    {
                        // Any exception from loading is swallowed and turned into null without a
                        // warning.
                        return null;
                    }

                    if( texture == null )
                    {
                        if( !lockInternalWarning )
                        {
                            lockInternalWarning = true;
                            Log.Warning( "TextureManager: Loading failed \"{0}\".", name );
                            lockInternalWarning = false;
                        }
                        return null;
                    }

                    return texture;
                }
                return null;
            }
            return base.ConvertFrom( context, culture, value );
        }
    }
}
