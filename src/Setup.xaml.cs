/*
 * Code-behind for the main window: it creates the SetupViewModel, gives it this window as its
 * ISetupView and makes it the DataContext.
 */
using System.Windows;
using System.Windows.Media.Animation;
using wellevia.Interfaces;
using wellevia.ViewModels;

namespace wellevia
{
    public partial class Setup : Window, ISetupView
    {
        public Setup()
        {
            InitializeComponent();

            SetupViewModel vm = new SetupViewModel();
            vm.View = this;
            DataContext = vm;
        }

        public void SetBusyState(bool value)
        {
            // Starts or removes the BusyAnimation resource on BusyStackPanel when that resource
            // exists. It also disables ButtonsRow while busy, so a second action cannot start.
            Storyboard storyboard = (Storyboard)TryFindResource("BusyAnimation");
            if (value)
            {
                storyboard?.Begin(BusyStackPanel, true);
            }
            else
            {
                storyboard?.Remove(BusyStackPanel);
            }

            ButtonsRow.IsEnabled = !value;
        }
    }
}
