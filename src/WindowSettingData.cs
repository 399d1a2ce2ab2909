/*
 * Window size, position and maximized flag, passed by reference so saved settings can overwrite
 * the current ones.
 */
namespace NiconicoIDExtractor
{
    public class WindowSettingData
    {
        public double width { get; set; }
        public double height { get; set; }
        public double left { get; set; }
        public double top { get; set; }
        public bool isMaximized { get; set; }
    }
}
