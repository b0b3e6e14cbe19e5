namespace Engine.MathEx { }
