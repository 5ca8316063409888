using System.Globalization;
namespace ZenneVio.RenmeVex.Utils
{
    public class ResourceCulture
    {
        /// <summary>
        /// The culture the strings are looked up in: the user's UI culture.
        /// </summary>
        public CultureInfo CI
        {
            get
            {
                // Read on every access, so a change of the thread's UI culture applies at once.
                return CultureInfo.CurrentUICulture;
            }
        }
    }
}
