// A plain stand-in for the Unity engine: only the members that src/ calls, so that the library
// builds and runs outside Unity. It is not the engine.
using System ;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x ;
        public float y ;

        public Vector2 ( float x, float y )
        {
            this.x = x ;
            this.y = y ;
        }
    }

    public struct Vector3
    {
        public float x ;
        public float y ;
        public float z ;

        public Vector3 ( float x, float y, float z )
        {
            this.x = x ;
            this.y = y ;
            this.z = z ;
        }

        public static Vector3 zero { get { return new Vector3( 0f, 0f, 0f ) ; } }

        public static Vector3 one { get { return new Vector3( 1f, 1f, 1f ) ; } }
    }

    public struct Quaternion
    {
        public float x ;
        public float y ;
        public float z ;
        public float w ;

        /// <summary>
        /// Rotation from Euler degrees, applied around z, then x, then y.
        /// </summary>
        public static Quaternion Euler ( Vector3 euler )
        {
            float toRadians = ( float )( Math.PI / 180.0 ) ;
            System.Numerics.Quaternion q = System.Numerics.Quaternion.CreateFromYawPitchRoll( euler.y * toRadians, euler.x * toRadians, euler.z * toRadians ) ;
            return new Quaternion { x = q.X, y = q.Y, z = q.Z, w = q.W } ;
        }
    }

    public struct Matrix4x4
    {
        /// <summary>
        /// The matrix, transposed: System.Numerics works on row vectors, this type on column vectors.
        /// </summary>
        private System.Numerics.Matrix4x4 mTransposed ;

        public static Matrix4x4 zero { get { return new Matrix4x4( ) ; } }

        public static Matrix4x4 identity { get { return new Matrix4x4 { mTransposed = System.Numerics.Matrix4x4.Identity } ; } }

        /// <summary>
        /// Read-only in this stub, whereas Unity's indexer can also set an element.
        /// </summary>
        public float this[ int row, int column ] { get { return mTransposed[ column, row ] ; } }

        /// <summary>
        /// Sets this matrix to translation * rotation * scale.
        /// </summary>
        public void SetTRS ( Vector3 position, Quaternion rotation, Vector3 scale )
        {
            System.Numerics.Quaternion q = new System.Numerics.Quaternion( rotation.x, rotation.y, rotation.z, rotation.w ) ;
            mTransposed = System.Numerics.Matrix4x4.CreateScale( scale.x, scale.y, scale.z ) * System.Numerics.Matrix4x4.CreateFromQuaternion( q ) * System.Numerics.Matrix4x4.CreateTranslation( position.x, position.y, position.z ) ;
        }
    }

    public struct Color
    {
        public float r ;
        public float g ;
        public float b ;
        public float a ;

        public Color ( float r, float g, float b )
        {
            this.r = r ;
            this.g = g ;
            this.b = b ;
            a = 1f ;
        }

        public static Color white { get { return new Color( 1f, 1f, 1f ) ; } }
    }

    public static class Mathf
    {
        public const float Epsilon = float.Epsilon ;

        public static float Abs ( float f )
        {
            return Math.Abs( f ) ;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output in this stub, whereas Unity sends the message to its Console
        /// window and log file.
        /// </summary>
        public static void Log ( object message )
        {
            Console.WriteLine( message ) ;
        }

        public static void LogError ( object message )
        {
            // Writes to standard error in this stub, whereas Unity records an error entry in its
            // Console and log.
            Console.Error.WriteLine( message ) ;
        }

        public static void LogException ( Exception exception )
        {
            Console.Error.WriteLine( exception ) ;
        }
    }
}

namespace AOT
{
    [ AttributeUsage( AttributeTargets.Method ) ]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute ( Type type )
        {
        }
    }
}
