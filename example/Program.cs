using System;
using System.Threading;
using BrowserKit;

// Opens PAGE, prints its title, writes TEXT into the field ID when both are given, prints the HTML
// and closes the window.
if (args.Length == 0)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- PAGE [ID TEXT]");
    return 1;
}

var browser = new RobotBrowser();
browser.InitializeWorkingSpace(args[0]);
while (!browser.LoadFinished())
{
    Thread.Sleep(50);
}
Console.WriteLine(browser.GetTitle());
if (args.Length > 2)
{
    browser.SetElementTextById(args[1], args[2]);
}
Console.WriteLine(browser.GetHtml());
browser.Close();
return 0;
