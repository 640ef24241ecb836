using System;
using System.Windows;
using System.Windows.Controls;

internal sealed partial class MainWindow : Window
{
    private UIElement moneyContent;
    private UIElement levelContent;
    private UIElement godModeContent;

    private void BuildCheatPages(Grid root) { throw new NotImplementedException("issue 8"); }
    private static string GetEts2DocumentsRoot() { throw new NotImplementedException("issue 8"); }
}
