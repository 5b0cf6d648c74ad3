using System;
using System.Windows;

namespace A_SSDTOOL.PageViewModel.Show_Dialog
{
    public partial class About : Window
    {
        public About() { throw new NotImplementedException(); }
    }
}
