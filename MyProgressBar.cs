/*
 * Builds a WPF ProgressBar with the given size and range. Callers take the bar with getProgressBar
 * to place it in their own layout, and move it with setValue. Nothing else in the Window is used.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;


namespace WpfApp1
{
    /*
     * 进度条
     */
    public class MyProgressBar : Window
    {
        private ProgressBar progressBar;

        public MyProgressBar(int width, int height, int min, int max)
        {
            this.progressBar = new ProgressBar();

            this.progressBar.Width = width;
            this.progressBar.Height = height;
            this.progressBar.Maximum = max;
            this.progressBar.Minimum = min;

            // The bar starts at 0 even when min is higher, because WPF coerces Value into the
            // Minimum to Maximum range.
            this.progressBar.Value = 0;
        }

        public ProgressBar getProgressBar()
        {
            return this.progressBar;
        }

        public void setValue(int value)
        {
            this.progressBar.Value = value;
        }

    }
}
