using System.Drawing;
using System.Windows.Forms;

namespace PELDEBEX.Client.Icon
{
    /// <summary>
    /// Icons of the controls. The art is missing: each icon is a blank placeholder.
    /// </summary>
    public static class ControlIconList
    {
        public const string PhoneCall = "PhoneCall";

        public static ImageList ImageList { get; } = Create();

        private static ImageList Create()
        {
            ImageList list = new ImageList();
            list.Images.Add(PhoneCall, new Bitmap(16, 16));
            return list;
        }
    }
}
