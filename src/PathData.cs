/*
 * Wraps a file or folder path and checks on construction whether it exists and whether it is a
 * directory. It picks a background brush from that result: gray when missing, yellow for a
 * directory and white for a file. Directories default to recursive analysis.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media;

namespace NiconicoIDExtractor
{
    class PathData : ITextParser
    {
        public PathData(String path)
        {
            this.path = path;
            this.baseName = Path.GetFileName(path);

            // Existence is checked first because File.GetAttributes throws for a path that is
            // neither a file nor a directory.
            this.isError = !File.Exists(path) && !Directory.Exists(path);

            if (this.isError)
            {
                this.isDirectory = false;
                this.isRecursiveAnalysisPath = false;
                this.backgroundColor = Brushes.Gray;
            }
            else
            {
                this.isDirectory = File.GetAttributes(path).HasFlag(FileAttributes.Directory);
                this.isRecursiveAnalysisPath = this.isDirectory;

                this.backgroundColor = (this.isDirectory ? Brushes.Yellow : Brushes.White);
            }
        }

        public String path { get; set; }
        public String baseName { get; set; }
        public bool isDirectory { get; set; }
        public bool isRecursiveAnalysisPath { get; set; }
        public bool isError { get; set; }

        public SolidColorBrush backgroundColor { get; set; }

        String ITextParser.GetText()
        {
            return this.path;
        }

        String ITextParser.GetSaveText()
        {
            return this.path;
        }
    }
}
