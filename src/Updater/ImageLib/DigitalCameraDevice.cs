namespace ZenneVio.RenmeVex.ImageLib
{
    /// <summary>
    /// The Kid Tough Camera device; the camera itself is found through Common.GetImportDrives.
    /// </summary>
    public class DigitalCameraDevice
    {
    }
}
