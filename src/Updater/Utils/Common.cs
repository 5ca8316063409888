/*
 * Names the button sets that FrmDialog offers: OK alone, or Yes and No.
 */
namespace ZenneVio.RenmeVex.Utils
{
    public static class Common
    {
        public enum MyDialogType
        {
            OK,
            YesNo
        }
    }
}
