/*
 * Tests that update detection follows the version served by a local HTTP listener on the
 * configured releases prefix. A version equal to the current one must report no update, "0.0.45"
 * must report one, and the check must report none once the listener is closed.
 */
using System.Configuration;
using System.Net;
using System.Text;
using Xunit;

namespace AssinaturaDeEmailNET4.Tests
{
    public class AtualizadorTeste
    {
        // Responde uma vez a version.json na pasta de releases do App.config deste projeto.
        private static bool VerificarComServidor(HttpListener servidor, string versao)
        {
            // Only one context is served per call, so each check needs its own call to answer its
            // request.
            servidor.GetContextAsync().ContinueWith(t =>
            {
                byte[] json = Encoding.UTF8.GetBytes("{\"version\":\"" + versao + "\"}");
                t.Result.Response.OutputStream.Write(json, 0, json.Length);
                t.Result.Response.Close();
            });
            return Atualizador.isUpdate(Atualizador.getVersao());
        }

        [Fact]
        public void VerificaAtualizacaoPelaVersaoDoServidor()
        {
            using (HttpListener servidor = new HttpListener())
            {
                servidor.Prefixes.Add(ConfigurationManager.AppSettings["UrlReleases"]);
                servidor.Start();

                Assert.False(VerificarComServidor(servidor, Atualizador.VERSAO_ATUAL));
                // Reuses the same listener because the first handler has already served its single
                // request.
                Assert.True(VerificarComServidor(servidor, "0.0.45"));
            }

            // Sem servidor, a leitura falha e não há atualização.
            Assert.False(Atualizador.isUpdate(Atualizador.getVersao()));
        }
    }
}
