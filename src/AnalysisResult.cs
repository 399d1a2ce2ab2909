/*
 * Splits one text entry into a video ID and an optional title, and keeps two display flags in step
 * with whether a title exists. Both parser-interface texts return only the ID.
 */
using System;

namespace NiconicoIDExtractor
{
    public class AnalysisResult : ITextParser
    {
        public static readonly String ID_HEADER = "<niconico_id>";
        public static readonly String TITLE_HEADER = "<niconico_title>";
        public static readonly String SEPARATOR = "<separator>";

        public String id { get; set; }

        private String _title;
        public String title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;

                // The button shows when the title is null or empty, and the title shows when it is
                // not.
                this.buttonVisiblity = String.IsNullOrEmpty(title);
                this.titleBisiblity = (this.buttonVisiblity == false);
            }
        }
        public bool buttonVisiblity { get; set; }
        public bool titleBisiblity { get; set; }

        String ITextParser.GetText()
        {
            return this.id;
        }

        String ITextParser.GetSaveText()
        {
            return this.id;
        }

        public AnalysisResult()
        {
        }

        public AnalysisResult(String data)
        {
            // Example: "<niconico_id>sm1<niconico_title>Song" splits into "<niconico_id>sm1" and
            // "Song", which gives ID "sm1" and title "Song". An empty title is dropped by
            // RemoveEmptyEntries, which leaves one piece and a null title.
            if (data.Contains(ID_HEADER) && data.Contains(TITLE_HEADER))
            {
                var headerDetailArray = new string[] { TITLE_HEADER };
                var detailArray = data.Split(headerDetailArray, StringSplitOptions.RemoveEmptyEntries);

                if (detailArray.Length > 0)
                {
                    this.id = detailArray[0].Replace(ID_HEADER, String.Empty);

                    if (detailArray.Length == 2)
                    {
                        this.title = detailArray[1];
                    }
                }
            }
            else
            {
                this.id = data;
            }
            // The flags are set here as well because the title setter does not run when no title
            // was parsed, and both flags would otherwise stay false.
            this.buttonVisiblity = String.IsNullOrEmpty(this.title);
            this.titleBisiblity = (this.buttonVisiblity == false);
        }
    }

}
