using System.Reflection;
using Engine.Utils;
using OgreInterop2;

namespace Engine.Renderer
{
    /// <summary>
    /// Defines a technique for rendering an object, including a fallback strategy for
    /// older graphics cards.
    /// </summary>
    public sealed unsafe class Technique
    {
        /// <summary>
        /// Use for internal native object storage.
        /// </summary>
        internal TechniqueApi* nativeHandle;

        Pass[] passes;

        internal Technique( TechniqueApi* nativeHandle )
        {
            this.nativeHandle = nativeHandle;
        }

        static ArrayAllocator<Pass> passesAllocator = new ArrayAllocator<Pass>( 16, true, 4 );
        internal void Release()
        {
            if( nativeHandle != null )
            {
                if( RendererWorld.Instance == null )
                    Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodInfo.GetCurrentMethod().Name );

                if( passes != null )
                {
                    for( int n = 0; n < passes.Length; n++ )
                        passes[ n ].Release();
                    passesAllocator.Free( passes );
                    passes = null;
                }

                nativeHandle = null;
            }
            System.GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Name of the technique.
        /// </summary>
        public string Name
        {
            get { return NativeBridge.ReadOutString( TechniqueApi.getName( nativeHandle ) ); }
            set { TechniqueApi.setName( nativeHandle, value ); }
        }

        void InitPasses()
        {
            if( passes == null )
            {
                int count = TechniqueApi.getNumPasses( nativeHandle );
                passes = passesAllocator.Alloc( count );
                for( int n = 0; n < count; n++ )
                {
                    var nativePass = (PassNative*)TechniqueApi.getPass( nativeHandle, n );
                    Pass pass = new Pass( nativePass, this );
                    passes[ n ] = pass;
                }
            }
        }

        /// <summary>
        /// Returns a list of the passes in this technique.
        /// </summary>
        public Pass[] Passes
        {
            get
            {
                InitPasses();
                return passes;
            }
        }

        /// <summary>
        /// Creates a new pass for this material technique. 
        /// </summary>
        /// <returns>A pointer to the newly created pass.</returns>
        public Pass CreatePass()
        {
            InitPasses();

            var nativePass = (PassNative*)TechniqueApi.createPass( nativeHandle );
            Pass pass = new Pass( nativePass, this );
            passesAllocator.AddElement( ref passes, pass );
            return pass;
        }

        /// <summary>
        /// Removes a pass by index. 
        /// </summary>
        /// <param name="index">Index of the pass to remove.</param>
        public void RemovePass( int index )
        {
            var pass = Passes[ index ];
            passesAllocator.RemoveElementAt( ref passes, index );
            pass.Release();
            TechniqueApi.removePass( nativeHandle, index );
        }

        /// <summary>
        /// Removes a pass by it's pointer.
        /// </summary>
        /// <param name="pass">Pointer to a pass within this technique.</param>
        public void RemovePass( Pass pass )
        {
            RemovePass( System.Array.IndexOf( passes, pass ) );
        }

        /// <summary>
        /// Removes all passes.
        /// </summary>
        public void RemoveAllPasses()
        {
            while( Passes.Length != 0 )
                RemovePass( Passes.Length - 1 );
        }

        /// <summary>
        /// Assesses whether this technique is supported given current graphics
        /// card capabilities.
        /// </summary>
        /// <returns>
        /// True if this technique is supported by the current hardware,
        /// false if it is not.
        /// </returns>
        public bool IsSupported()
        {
            return TechniqueApi.isSupported( nativeHandle );
        }

        /// <summary>
        /// Gets the name of the material scheme which this technique is a part of.
        /// </summary>
        /// <remarks>
        /// A material can contain multiple techniques, which can be used to
        /// implement fallbacks for different hardware, and alternative ways to
        /// achieve the same effect. Each of these techniques can also be
        /// assigned to a scheme, which is a named indicator that can be used
        /// to control which technique is used.
        /// </remarks>
        public string SchemeName
        {
            get { return NativeBridge.ReadOutString( TechniqueApi.getSchemeName( nativeHandle ) ); }
            set { TechniqueApi.setSchemeName( nativeHandle, value ); }
        }
    }
}
