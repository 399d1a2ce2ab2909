/*
 * An ID entry with a note and a check flag; its text is the bare ID, and its saved line joins ID,
 * check and note with the separator.
 */
namespace NiconicoIDExtractor
{
    public class CommonIdContent : ITextParser
    {
        public string Id { get; set; }
        public string Note { get; set; }
        public bool Check { get; set; } = true;

        string ITextParser.GetText()
        {
            return Id;
        }
        string ITextParser.GetSaveText()
        {
            return $"{Id}{Utility.SEPARATOR}{Check}{Utility.SEPARATOR}{Note}";
        }
    }
}
