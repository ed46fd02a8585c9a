/*
 * Hosts a WebView2 browser that shows HTML summaries. The constructor starts initialization
 * without awaiting it. That initialization checks for the runtime, sets a per-user data folder,
 * and switches off scripting and web messaging once the core is ready. DisplaySummary wraps the
 * given HTML in a full document and shows it at once. If the browser core does not exist yet, it
 * queues the HTML on the initialization event.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;

namespace AiAssistantLite.WpfPages;

public partial class Page1 : UserControl
{
    public Page1()
    {
        InitializeComponent();
        // This is async void and not awaited, so the constructor returns before the browser is
        // ready; errors are shown inside the method and never reach the caller.
        InitializeWebView2();
    }

    private async void InitializeWebView2()
    {
        try
        {
            if (!IsWebView2RuntimeInstalled())
            {
                MessageBox.Show(
                    "Aplikacja wymaga zainstalowanego środowiska WebView2 Runtime. Proszę pobrać i zainstalować je z adresu: https://go.microsoft.com/fwlink/p/?LinkId=2124703",
                    "Brak WebView2 Runtime",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
                return;
            }

            string appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "AiAssistantLite", "WebView2UserData");

            // Creation properties only take effect if they are set before EnsureCoreWebView2Async
            // creates the core, so this step must stay ahead of that call.
            SummaryBrowser.CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties
            {
                UserDataFolder = appDataPath
            };

            // The handler is subscribed before initialization starts, so the settings are applied
            // as soon as the core exists; on failure nothing is changed.
            SummaryBrowser.CoreWebView2InitializationCompleted += (sender, args) =>
            {
                if (args.IsSuccess)
                {
                    SummaryBrowser.CoreWebView2.Settings.IsScriptEnabled = false;
                    SummaryBrowser.CoreWebView2.Settings.IsWebMessageEnabled = false;
                }
            };

            await SummaryBrowser.EnsureCoreWebView2Async();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Błąd podczas inicjalizacji WebView2: " + ex.Message);
        }
    }

    /// <summary>
    /// Wyświetla treść HTML w kontrolce.
    /// </summary>
    public void DisplaySummary(string htmlContent)
    {
        if (SummaryBrowser.CoreWebView2 != null)
        {
            // The content is inserted as raw markup without escaping, and the meta tag makes the
            // page decode as UTF-8.
            string wrappedHtml = "<!DOCTYPE html><html><head><meta charset=\"UTF-8\"></head><body>"
                                 + htmlContent
                                 + "</body></html>";
            SummaryBrowser.NavigateToString(wrappedHtml);
        }
        else
        {
            // Zaczekaj na pełne uruchomienie WebView2
            SummaryBrowser.CoreWebView2InitializationCompleted += (sender, args) =>
            {
                // Each call made before the core exists adds its own handler, and that handler
                // runs when initialization completes.
                if (args.IsSuccess)
                {
                    string wrappedHtml = "<!DOCTYPE html><html><head><meta charset=\"UTF-8\"></head><body>"
                                         + htmlContent
                                         + "</body></html>";
                    SummaryBrowser.NavigateToString(wrappedHtml);
                }
                else
                {
                    MessageBox.Show("Nie udało się zainicjalizować WebView2: " + args.InitializationException.Message);
                }
            };
        }
    }

    private bool IsWebView2RuntimeInstalled()
    {
        try
        {
            // This call throws when no runtime is found, so both an exception and an empty version
            // string count as not installed.
            string version = CoreWebView2Environment.GetAvailableBrowserVersionString();
            return !string.IsNullOrEmpty(version);
        }
        catch
        {
            return false;
        }
    }
}
