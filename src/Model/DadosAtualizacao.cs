/*
 * Carries a version string and a URL as settable properties.
 */
namespace AssinaturaDeEmailNET4.Model
{
    class DadosAtualizacao
    {
        public string versao { get; set; }
        public string url { get; set; }
    }
}
