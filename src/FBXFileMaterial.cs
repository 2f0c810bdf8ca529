using System ;
using System.Runtime.InteropServices ;

/// <summary>
/// This class represent FBX material of a mesh.
/// </summary>
public class FBXFileMaterial
{
    #region EXTERN_METHODS
    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileMaterial_GetName ( System.IntPtr material ) ;

    [ DllImport( "FBXSDKMacOSLibrary" ) ]
    private static extern IntPtr FBXFileMaterial_GetTextureFileName ( System.IntPtr material ) ;
    #endregion EXTERN_METHODS

    #region VARIABLES
    /// <summary>
    /// This is the material name.
    /// </summary>
    public string materialName = string.Empty ;

    /// <summary>
    /// This is file name of the material diffuse texture, empty when it has none.
    /// </summary>
    public string textureFileName = string.Empty ;
    #endregion VARIABLES

    #region METHODS
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="material">This parameter describe material pointer from platform plugin.</param>
    public FBXFileMaterial ( System.IntPtr material )
    {
        materialName    = Marshal.PtrToStringAnsi( FBXFileMaterial_GetName( material ) ) ;
        textureFileName = Marshal.PtrToStringAnsi( FBXFileMaterial_GetTextureFileName( material ) ) ;
    }
    #endregion METHODS
}
