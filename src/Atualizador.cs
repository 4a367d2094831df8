/*
 * Checks a remote version file and, when its version differs from the built-in one, downloads the
 * new executable to the temp folder while a progress window is shown. It then writes a batch
 * script that replaces this executable, starts the new one and ends the current process. Both the
 * update and the standalone version lookup build their addresses from the UrlReleases app setting.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace AssinaturaDeEmailNET4
{
    public class Atualizador
    {
        /// <summary>
        /// Compared by plain string inequality, so any remote value other than this one counts as
        /// an update, even a lower version.
        /// </summary>
        public const string VERSAO_ATUAL = "0.0.44";
        private static readonly string URL_RELEASES = ConfigurationManager.AppSettings["UrlReleases"];
        /// <summary>
        /// No separator is added, so the UrlReleases setting needs its trailing slash.
        /// </summary>
        private static readonly string URL_JSON = URL_RELEASES + "version.json";

        
        public class DadosVersao
        {
            /// <summary>
            /// Lowercase so it matches the "version" key, since System.Text.Json matches property
            /// names case-sensitively by default.
            /// </summary>
            public string version { get; set; }
        }

        /// <summary>
        /// Being async void, callers can't await it. Failures are handled inside, and a successful
        /// update ends the process instead of returning.
        /// </summary>
        public static async void Atualizar()
        {
            PopUpAtualizacao updateWindow = null;
            try
            {
                using (WebClient client = new WebClient())
                {
                    var json = client.DownloadString(URL_JSON);
                    var dados = JsonSerializer.Deserialize<DadosVersao>(json);

                    string novaVersao = dados.version;
                    // Spaces are written as %20 because the version is spliced into a URL file
                    // name.
                    string NOVA_URL_EXE = URL_RELEASES +
                        $"Assinatura%20de%20Email%20IXRENIX%20v.{novaVersao}.exe";

                    // 🔹 Atualiza somente se a versão remota for diferente da atual
                    if (novaVersao != VERSAO_ATUAL)
                    {
                        string novoCaminho = Path.Combine(Path.GetTempPath(), "Assinatura de Email IXRENIX.exe");

                        // 🔸 Cria janela para exibir progresso manual
                        updateWindow = new PopUpAtualizacao();
                        updateWindow.Show();
                        // The empty Invoke at Render priority lets the window paint before the
                        // download starts.
                        updateWindow.Dispatcher.Invoke(() => { }, DispatcherPriority.Render);

                        Stopwatch sw = Stopwatch.StartNew();

                        // 🔹 Baixa normalmente
                        await client.DownloadFileTaskAsync(NOVA_URL_EXE, novoCaminho);

                        // 🔹 Aguarda até 5 segundos antes de finalizar
                        while (sw.Elapsed.TotalSeconds < 5)
                        {
                            // Keeps the window up for at least five seconds in total. For example,
                            // a 2-second download waits about 3 more seconds, while a 7-second
                            // download skips the loop.
                            await Task.Delay(100);
                        }

                        // 🔹 Cria script .bat para substituir o exe
                        string exeAtual = Process.GetCurrentProcess().MainModule.FileName;
                        string exeAtualName = Path.GetFileName(exeAtual);
                        // Gives the current folder with the fixed file name, e.g. C:\App\Old.exe
                        // becomes C:\App\ plus the fixed name.
                        string destinoFinal = exeAtual.Replace(exeAtualName, "Assinatura de Email IXRENIX.exe");

                        string script;
                        // Only when the running file already has the fixed name is it deleted
                        // before the move. Otherwise the old file stays beside the new one.
                        if (!string.IsNullOrEmpty(exeAtual) && exeAtualName == "Assinatura de Email IXRENIX.exe")
                        {
                            // The two-second pause gives Environment.Exit time to end this
                            // process, and taskkill forces it if it hasn't.
                            script =
                            "@echo off\r\n" +
                            "timeout /t 2 >nul\r\n" +
                            $"taskkill /f /im \"{exeAtualName}\" >nul 2>&1\r\n" +   // mata com o nome real
                            $"del /f /q \"{exeAtual}\"\r\n" +                       // apaga o exe atual
                            $"move /y \"{novoCaminho}\" \"{destinoFinal}\"\r\n" +   // move a nova versão
                            $"start \"\" \"{destinoFinal}\"\r\n" +                  // abre a nova versão
                            "exit";
                        }
                        else
                        {
                             script =
                                "@echo off\r\n" +
                                "timeout /t 2 >nul\r\n" +
                                $"taskkill /f /im \"{exeAtualName}\" >nul 2>&1\r\n" +   // mata com o nome real
                                $"move /y \"{novoCaminho}\" \"{destinoFinal}\"\r\n" +   // move a nova versão
                                $"start \"\" \"{destinoFinal}\"\r\n" +                  // abre a nova versão
                                "exit";
                        }


                        string batPath = Path.Combine(Path.GetTempPath(), "updateAssinaturaIXRENIX.bat");
                        File.WriteAllText(batPath, script);

                        // 🔹 Executa o script (some no processo atual)
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = batPath,
                            UseShellExecute = true,
                            WindowStyle = ProcessWindowStyle.Hidden
                        });


                        // 🔸 Fecha janela e processo atual
                        updateWindow.Close();
                        Environment.Exit(0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Sem atualização, o programa segue na versão atual: volta a janela principal.
                Application.Current.MainWindow.Visibility = Visibility.Visible;
                // Null when the failure came before the window was created, for example if the
                // version file could not be read.
                updateWindow?.Close();
            }
        }

        public static Boolean isUpdate(String versao)
        {
            if (versao != VERSAO_ATUAL) return true;

            return false;
        }

        /// <summary>
        /// Falls back to VERSAO_ATUAL on any failure, so isUpdate(getVersao()) returns false when
        /// offline.
        /// </summary>
        public static string getVersao()
        {
            string versao = VERSAO_ATUAL;
            try
            {
                using (WebClient client = new WebClient())
                {
                    string json = client.DownloadString(URL_JSON);
                    var dados = JsonSerializer.Deserialize<DadosVersao>(json);

                    versao = dados.version;
                }
            }
            catch (Exception ex)
            {
            }

            return versao;
        }

        
    }
}
