using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace Quavelin;

public partial class MainWindow : Window
{
    private const string Host = "quavelin.example";
    private const string Inicio = "https://quavelin.example/biblioteca.php?app=1&plataforma=windows";

    public MainWindow()
    {
        InitializeComponent();
        // Initialization runs after Loaded, once the window and the Web control exist.
        Loaded += async (_, _) => await IniciarAsync();
    }

    private async Task IniciarAsync()
    {
        try
        {
            var pasta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Quavelin");
            // The browser profile lives in a per-user folder under LocalApplicationData, so
            // cookies and sign-ins persist between runs.
            var ambiente = await CoreWebView2Environment.CreateAsync(null, pasta);
            await Web.EnsureCoreWebView2Async(ambiente);

            var nav = Web.CoreWebView2;
            nav.Settings.IsStatusBarEnabled = false;
            nav.Settings.AreDevToolsEnabled = false;
            // An empty or blank page title falls back to the app name.
            nav.DocumentTitleChanged += (_, _) => Title = string.IsNullOrWhiteSpace(nav.DocumentTitle) ? "Quavelin" : nav.DocumentTitle;

            // Links que abririam uma janela nova (ex.: links com target="_blank"): os do site continuam na propria janela, os demais abrem no navegador padrao.
            nav.NewWindowRequested += (_, e) =>
            {
                // Handled is set in both branches, so a popup window is never created.
                if (EhDoSite(e.Uri)) { e.Handled = true; nav.Navigate(e.Uri); }
                else { e.Handled = true; AbrirFora(e.Uri); }
            };

            // Navegacao principal: so o site; paginas externas abrem no navegador padrao (com excecao do login do Google e do pagamento, que precisam ficar na janela).
            nav.NavigationStarting += (_, e) =>
            {
                // This also fires for redirects, so sign-in and payment hops stay in the window
                // only while their hosts pass one of these checks.
                if (EhDoSite(e.Uri) || EhPermitido(e.Uri)) return;
                e.Cancel = true;
                AbrirFora(e.Uri);
            };

            nav.Navigate(Inicio);
        }
        catch (WebView2RuntimeNotFoundException)
        {
            Aviso.Text = "Para usar o Quavelin, instale o Microsoft Edge WebView2 (gratuito):\nhttps://go.microsoft.com/fwlink/p/?LinkId=2124703";
            Aviso.Visibility = Visibility.Visible;
            // Besides the message, the download page opens in the default browser.
            AbrirFora("https://go.microsoft.com/fwlink/p/?LinkId=2124703");
        }
    }

    private static bool EhDoSite(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var u) && EhDoDominio(u.Host, Host);

    private static bool EhPermitido(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var u)
        && (u.Scheme == "about" || u.Scheme == "data" || u.Scheme == "blob"
            || EhDoDominio(u.Host, "accounts.google.com") || EhDoDominio(u.Host, "mercadopago.com.br") || EhDoDominio(u.Host, "mercadopago.com")
            || EhDoDominio(u.Host, "mercadolivre.com") || EhDoDominio(u.Host, "hotmart.com"));

    // The host is the domain itself or one of its subdomains.
    private static bool EhDoDominio(string host, string dominio) =>
        host == dominio || host.EndsWith("." + dominio);

    private static void AbrirFora(string url)
    {
        // Only http and https go to the shell; any other scheme a page requests is dropped rather
        // than launched.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var u)
            || (u.Scheme != Uri.UriSchemeHttps && u.Scheme != Uri.UriSchemeHttp)) return;
        // A failure to start the default browser is swallowed, so a link click never ends the app.
        try { Process.Start(new ProcessStartInfo(u.AbsoluteUri) { UseShellExecute = true }); } catch { /* navegador padrao indisponivel */ }
    }
}
