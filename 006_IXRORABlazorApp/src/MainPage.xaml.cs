/*
 * A MAUI content page whose layout comes from its XAML markup.
 */
using Microsoft.Maui.Controls;

namespace IXRORA.BlazorApp
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            // Builds the XAML-declared controls; run before touching any of them.
            InitializeComponent();
        }
    }
}
