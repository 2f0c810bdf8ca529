using System ;
using System.Runtime.InteropServices ;
using UnityEngine ;

/// <summary>
/// This class represent FBX control point, the position of a mesh vertex.
/// </summary>
public class FBXFileControlPoint
{
    #region EXTERN_METHODS
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern double FBXFileControlPoint_GetPositionX ( System.IntPtr controlPoint ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern double FBXFileControlPoint_GetPositionY ( System.IntPtr controlPoint ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern double FBXFileControlPoint_GetPositionZ ( System.IntPtr controlPoint ) ;
    #endregion EXTERN_METHODS

    #region VARIABLES
    /// <summary>
    /// This is control point position.
    /// </summary>
    public Vector3 position = Vector3.zero ;
    #endregion VARIABLES

    #region METHODS
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="controlPoint">This parameter describe control point pointer from platform plugin.</param>
    public FBXFileControlPoint ( System.IntPtr controlPoint )
    {
        position.x = ( float )FBXFileControlPoint_GetPositionX( controlPoint ) ;
        position.y = ( float )FBXFileControlPoint_GetPositionY( controlPoint ) ;
        position.z = ( float )FBXFileControlPoint_GetPositionZ( controlPoint ) ;
    }
    #endregion METHODS
}
