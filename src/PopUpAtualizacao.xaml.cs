/*
 * Opens a window with two labels that show the current version and the version returned by
 * Atualizador.getVersao.
 */
using System.Windows;
using System.Windows.Controls;

namespace AssinaturaDeEmailNET4
{
    /// <summary>
    /// Interação lógica para PopUpAtualizacao.xaml
    /// </summary>
    public partial class PopUpAtualizacao : Window
    {
        public PopUpAtualizacao()
        {
            InitializeComponent();
            // The label's design-time content acts as a prefix, and the version text follows it.
            lblVersaoAtualPopUp.Content = lblVersaoAtualPopUp.Content.ToString()+ Atualizador.VERSAO_ATUAL;
            lblAtualizandoParaPopUp.Content = lblAtualizandoParaPopUp.Content.ToString() + Atualizador.getVersao();
        }
    }
}
