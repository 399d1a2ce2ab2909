/*
 * Holds one library entry: an ID, credit text and author, a flag for splitting the author out of
 * the image title, a paragraph ID, a last-update time and an output flag. Both ITextParser methods
 * serialize it as HEADER followed by seven fields joined with SEPARATOR. The string constructor
 * accepts layouts with 4, 6, or 7 or more fields. NewLibraryDataFrom creates an entry with the
 * default paragraph ID and can fetch the credit and update time.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace NiconicoIDExtractor
{
    public class LibraryData : ITextParser
    {
        public string Id { get; set; }
        public bool SplitAuthorInImageTitle { get; set; }
        public string ParagraphId { get; set; }
        public string LastTitleUpdateTime { get; set; }    //  動画の更新日時(APIによって分単位で返される)

        /// <summary>
        /// Placed in front of the serialized fields.
        /// </summary>
        public static readonly string HEADER = "<libraryHeader>";
        string ITextParser.GetText()
        {
            // Field order: Id, Text, Author, split flag, ParagraphId, update time, IsOutput. These
            // seven fields match the constructor's branch for 7 or more fields.
            return HEADER + Id + Utility.SEPARATOR + this.CreditData.Text + Utility.SEPARATOR + this.CreditData.Author + Utility.SEPARATOR + this.SplitAuthorInImageTitle.ToString()
                + Utility.SEPARATOR + this.ParagraphId + Utility.SEPARATOR + this.LastTitleUpdateTime + Utility.SEPARATOR + this.IsOutput.ToString();
        }
        string ITextParser.GetSaveText()
        {
            return HEADER + Id + Utility.SEPARATOR + this.CreditData.Text + Utility.SEPARATOR + this.CreditData.Author + Utility.SEPARATOR + this.SplitAuthorInImageTitle.ToString()
                + Utility.SEPARATOR + this.ParagraphId + Utility.SEPARATOR + this.LastTitleUpdateTime + Utility.SEPARATOR + this.IsOutput.ToString();
        }

        //  出力に組み込まれるとき、組み込まれて解析に失敗した時に追加する項目

        public Utility.CreditData CreditData { get; set; } = new();
        public bool IsOutput { get; set; } = true;

        public LibraryData()
        {

        }

        //  テキストからのインスタンス生成
        public LibraryData(string data)
        {
            // StringSplitOptions.None keeps empty fields, so the count reflects every separator.
            string[] array = data.Split(new string[] { Utility.SEPARATOR }, StringSplitOptions.None);
            // Any other count, such as 1 to 3 or 5, leaves every property at its default.
            if (4 == array.Length)
            {
                //  最初のリリースで使用していたフォーマット。作品のID,作品のタイトル、入力補助、最終更新時刻を利用していた(最後の区切りが抜けていることに注意)
                this.Id = array[0];
                this.CreditData.Text = array[1];
                this.ParagraphId = array[2];
                this.LastTitleUpdateTime = array[3];
            }
            else if (6 == array.Length)
            {
                //  作品のID,作品のタイトル、作品の作者,画像タイトルの作者情報分割の有無、入力補助、最終更新時刻を利用していた
                this.Id = array[0];
                this.CreditData.Text = array[1];
                this.CreditData.Author = array[2];
                // bool.Parse accepts only "True" or "False", ignoring case, and throws on anything
                // else.
                this.SplitAuthorInImageTitle = bool.Parse(array[3]);
                this.ParagraphId = array[4];
                this.LastTitleUpdateTime = array[5];
            }
            else if (7 <= array.Length)
            {
                //  作品のID,作品のタイトル、作品の作者,画像タイトルの作者情報分割の有無、入力補助、最終更新時刻、出力状態フラグ
                this.Id = array[0];
                this.CreditData.Text = array[1];
                this.CreditData.Author = array[2];
                this.SplitAuthorInImageTitle = bool.Parse(array[3]);
                this.ParagraphId = array[4];
                this.LastTitleUpdateTime = array[5];
                this.IsOutput = bool.Parse(array[6]);
            }
        }

        //  ランキング、マイリストの場合はクレジットが不正となることがあるので、その判定方法。
        //  Textが通常は無く、Authorの存在と、Textが存在し、異常系メッセージが含まれている場合が対象
        public bool IsInvalidCredit()
        {
            // Invalid when both Text and Author are empty, or when Text contains the error header;
            // the first test short-circuits before Contains runs.
            return (string.IsNullOrEmpty(CreditData.Text) && string.IsNullOrEmpty(CreditData.Author))
                || this.CreditData.Text.Contains(Utility.errorMessageHeader);

        }

        //  ライブラリ作成時に必要な処理を共通化
        //  fileNameによってAPIで取得するパターンと、それを飛ばすパターン、どちらもあり得る状況なのでbool型
        public static LibraryData NewLibraryDataFrom(string id, bool checkTitle)
        {
            var data = new LibraryData()
            {
                Id = id,
                ParagraphId = AnalysisResultStackPanel.DEFAULT_COMBO_BOX_ID
            };

            // When checkTitle is false, CreditData keeps its default and LastTitleUpdateTime stays
            // unset.
            if (checkTitle)
            {
                data.CreditData = Utility.CreditOf(id);
                data.LastTitleUpdateTime = Utility.NewTitleUpdateTime();
            }

            return data;
        }
    }
}
