// Stand-in for the MAUI platform host: builds the app as MauiProgram says, gives SecureStorage a file to keep its
// values in, takes the window the App creates and serves its page's BlazorWebView at http://127.0.0.1:<port>/
// (port: first argument, default 5080). Open that address in a browser; Ctrl+C ends it.
using System.Reflection;
using IXRORA.BlazorApp;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var storageFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXRORA", "securestorage.json");
typeof(SecureStorage).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [new FileSecureStorage(storageFile)]);

var mauiApp = MauiProgram.CreateMauiApp();
// The platform's UI thread, which the web view's renderer shares.
var uiThread = Microsoft.AspNetCore.Components.Dispatcher.CreateDefault();
var window = await uiThread.InvokeAsync(() => (Window)mauiApp.Services.GetRequiredService<IApplication>().CreateWindow(null));
var webView = window.Page!.GetVisualTreeDescendants().OfType<BlazorWebView>().First();
var url = new Uri($"http://127.0.0.1:{port}/");
await webView.StartAsync(mauiApp.Services, url, uiThread);
Console.WriteLine($"IXRORA is served at {url} (Ctrl+C ends it)");
await Task.Delay(Timeout.Infinite);
