// Картинки диалога и иконки трея: изображений в репозитории нет, поэтому это пустые заглушки
// нужного размера (blank placeholders).
using System.Drawing;

namespace RALNEZO.PosGui.Properties
{
    internal static class Resources
    {
        internal static Bitmap _121 => new Bitmap(32, 32);
        internal static Bitmap _122 => new Bitmap(32, 32);
        internal static Bitmap _129 => new Bitmap(32, 32);
        internal static Bitmap _53 => new Bitmap(32, 32);

        internal static Icon gear_forbidden => BlankIcon();
        internal static Icon user_headphones => BlankIcon();
        internal static Icon hand_point2 => BlankIcon();
        internal static Icon hand_point_find => BlankIcon();
        internal static Icon hand_point => BlankIcon();

        private static Icon BlankIcon()
        {
            using (var bmp = new Bitmap(16, 16))
                return Icon.FromHandle(bmp.GetHicon());
        }
    }
}
