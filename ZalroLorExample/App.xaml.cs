using System.Windows;

namespace ZalroLorExample
{
    /// <summary>
    /// Host of the library's parts: ZalroLorExample.exe &lt;image folder&gt; &lt;copy target&gt;
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Resources.MergedDictionaries.Add(ZalroLor.Languages.Language.LanguageResDir);
            new MainWindow(e.Args).Show();
        }
    }
}
