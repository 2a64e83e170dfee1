using EldaRex.Settings;

namespace EldaRex
{
    namespace Line
    {
        /// <summary>
        /// an interface to impement methods witch print using lines
        /// </summary>
        public interface IPrintLines
        {
            /// <summary>
            /// Callers can check this before CutPaper. CutPaper does nothing when the printer
            /// cannot cut.
            /// </summary>
            bool CanCutPaper();
            /// <summary>
            /// Writes specifc text to printer
            /// </summary>
            /// <param name="text">text</param>
            /// 
            void Write(string text);
            /// <summary>
            /// Writes a line to printer using text and a line feed.
            /// </summary>
            /// <param name="text">text</param>
            /// 
            void WriteLine(string text);
            /// <summary>
            /// cuts the Paper, if the printer cant - nothing will happen
            /// </summary>
            void CutPaper();
            /// <summary>
            /// Use this function only if the ive received IsReady = true
            /// </summary>
            void WaitPerLine();
            /// <summary>
            /// Opens Printer
            /// </summary>
            void Open();
            /// <summary>
            /// Closes Printer
            /// </summary>
            void Close();



        }
    }
}
