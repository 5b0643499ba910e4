/*
 * Pairs a wizard page's index with its title; the byte index is widened to int and cannot change
 * after construction, while the title can.
 */
namespace wellevia.Model
{
    internal class PageData
    {
        internal PageData(byte pageIndex, string pageTitle)
        {
            PageTitle = pageTitle;
            PageIndex = pageIndex;
        }

        public string PageTitle { get; set; }

        public int PageIndex { get; }
    }
}
