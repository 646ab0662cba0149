/*
 * WPF application class; its constructor is empty and adds no startup logic.
 */
using System.Windows;

namespace AN_Extractor
{
    public partial class App : Application
    {
        public App()
        {
        }
    }
}
