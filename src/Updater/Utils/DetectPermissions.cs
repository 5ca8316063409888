using System.Security.Principal;
namespace ZenneVio.RenmeVex.Utils
{
    public static class DetectPermissions
    {
        /// <summary>
        /// True when the current user is in the Windows guest role.
        /// </summary>
        public static bool GetGuestRole()
        {
            // This checks the identity of the running process; a guest may also hold other roles.
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Guest);
        }
    }
}
