using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace MineTro.Gui.Controls
{
    public class PageRangeEditor : TextBox
    {
        private int[] selectedPages;
        private int pageCount;

        public int[] SelectedPages
        {
            get { return selectedPages; }
            private set { selectedPages = value; }
        }

        public int PageCount
        {
            get { return pageCount; }
            set { pageCount = value; }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            string newString = Text.Insert(CaretIndex, e.Text);
            if (!isCorrectForm(newString))
            {
                System.Media.SystemSounds.Beep.Play();
                e.Handled = true;
                return;
            }
            base.OnTextInput(e);
        }

        private bool isCorrectForm(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                SelectedPages = null;
                return true;
            }

            string[] values = null;
            try
            {
                HashSet<int> newSelectedPages = new HashSet<int>();
                string[] ranges = str.Split(',');
                foreach (string range in ranges)
                {
                    if (!string.IsNullOrEmpty(range.Trim()))
                    {
                        if (range.IndexOf('-') >= 0)      // a range
                        {
                            values = range.Split('-');
                            if (values.Count() != 2)
                                return false;
                            if (!values.Any((e) => { return string.IsNullOrEmpty(e.Trim()); }))
                            {
                                int start = parseNumber(values[0]);
                                int end = parseNumber(values[1]);
                                for (int i = start; i <= end; i++)
                                {
                                    newSelectedPages.Add(i);
                                }
                            }
                        }
                        else                         // a number
                        {
                            newSelectedPages.Add(parseNumber(range));
                        }
                    }
                }
                SelectedPages = newSelectedPages.OrderBy((e) => { return e; }).ToArray();
            }
            catch
            {
                return false;
            }
            return true;
        }

        private int parseNumber(string str)
        {
            int pageNumber = int.Parse(str);
            if (pageNumber > PageCount || pageNumber <= 0)
                throw new ApplicationException();
            return pageNumber;
        }
    }
}
