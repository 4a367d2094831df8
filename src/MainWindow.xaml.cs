/*
 * Builds an e-mail signature image from the details typed into the window and the company chosen
 * in pckEmpresas, and keeps a live preview of it. Each edit ends in AtualizarRascunho, which has
 * GerarImagem draw text and icons with GDI+ onto a background PNG taken from the application
 * resources, then turns that bitmap into a WPF BitmapSource for display. The constructor loads two
 * embedded fonts into a PrivateFontCollection, and the drawing fonts are built from it. The name
 * font is swapped for a smaller copy on every name edit so the name fits 110 pixels. The layout
 * fields altura_base, pos_nome and pos_cargo are shared state that GerarImagem rewrites on every
 * call. Saving writes the image to the desktop under a free file name, and the theme button
 * animates the window's background brushes.
 */
using System;
using System.CodeDom;
using System.Data;
using System.Reflection;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using DG = System.Drawing.Graphics;
using AssinaturaDeEmailNET4.Model;

namespace AssinaturaDeEmailNET4
{
    public partial class MainWindow : Window
    {
        #region Variaveis
        /// <summary>
        /// Type codes for GerarUri, choosing the resource folder: background images, icons or
        /// fonts.
        /// </summary>
        public static int TIPO_ESPELHO = 1;
        public static int TIPO_ICONE = 2;
        public static int TIPO_FONTE = 3;

        #region Thema
        /// <summary>
        /// Tracks the current theme so btnTema_Click knows which way to switch.
        /// </summary>
        public bool tema_claro = true;

        /// <summary>
        /// Blue is used for the button and labels in the light theme. White takes that role in the
        /// dark theme.
        /// </summary>
        public Brush azul_btn = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#135B96"));
        public Brush branco_btn = new SolidColorBrush(Colors.White);

        public Color branco_fundo = Colors.White;
        public Color escuro_fundo = (Color)ColorConverter.ConvertFromString("#292929");

        /// <summary>
        /// Duration in milliseconds of the background colour animations in AnimacaoTrocarFundo.
        /// </summary>
        public int tempo_anim = 300;
        #endregion

        #region Fonts
        /// <summary>
        /// Frees the GDI bitmap handle that GerarSourceDeBitmap gets from Bitmap.GetHbitmap. That
        /// handle is not released by the garbage collector.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Fixed 6.6-point reference size from which AjustarFonteParaBitmap starts shrinking. It is
        /// never disposed by the name handler.
        /// </summary>
        private System.Drawing.Font refNomeFont;
        /// <summary>
        /// Current name font. It starts equal in size to refNomeFont and is replaced by a shrunk
        /// copy whenever the name changes.
        /// </summary>
        private System.Drawing.Font nomeFont;
        private System.Drawing.Font cargoSetorFont;
        private System.Drawing.Font outrosFont;
        private System.Drawing.Font siteFont;

        /// <summary>
        /// Drawing positions for the name and the title/department line. GerarImagem and
        /// txtNome_TextChanged overwrite them, so the constructor values hold only until the first
        /// redraw.
        /// </summary>
        private System.Drawing.Point pos_nome;
        private System.Drawing.Point pos_cargo;
        /// <summary>
        /// Base y offset of the text block. GerarImagem resets it to 17 and then raises it for
        /// every empty field.
        /// </summary>
        private int altura_base;
        /// <summary>
        /// Holds the embedded font families. The drawing fonts refer to its Families, so it must
        /// stay alive as long as they do.
        /// </summary>
        public System.Drawing.Text.PrivateFontCollection fonts = new System.Drawing.Text.PrivateFontCollection();
        #endregion
        #endregion

        /// <summary>
        /// The XAML controls must exist before anything else here runs, so InitializeComponent
        /// comes first. The fonts are created after the company picker is set.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            btnVersao.Content = "v." + Atualizador.VERSAO_ATUAL;

            // When Atualizador.isUpdate returns true for the value from Atualizador.getVersao, the
            // main panel is hidden and Atualizador.Atualizar is called. The constructor then
            // carries on with the rest of its setup either way.
            if(Atualizador.isUpdate(Atualizador.getVersao()))
            {
                janelaPrincipal.Visibility = Visibility.Hidden;
                Atualizador.Atualizar();
            }

            // If this changes the selection, pckEmpresas_SelectionChanged can run before the fonts
            // below exist. That handler discards any exception from its redraw.
            pckEmpresas.SelectedIndex = 0;
            // The returned collection replaces the empty one made in the field initializer.
            fonts = GerarFont();

            txtNome.Focus();

            // Two separate Font objects are made on purpose. Later the name handler can dispose
            // nomeFont without ever touching refNomeFont.
            refNomeFont = new System.Drawing.Font(fonts.Families[0], 6.6f);
            nomeFont = new System.Drawing.Font(fonts.Families[0], 6.6f);

            cargoSetorFont = new System.Drawing.Font(fonts.Families[0], 3.6f);
            outrosFont = new System.Drawing.Font(fonts.Families[0], 3.1f);
            // Families[1] needs a second family in the collection. If a font resource is missing,
            // GerarFont adds fewer fonts and this index is out of range.
            siteFont = new System.Drawing.Font(fonts.Families[1], 2.8f);

            altura_base = 23;
            pos_nome = new System.Drawing.Point(245, altura_base);
            pos_cargo = new System.Drawing.Point(248, pos_nome.Y + 30);
        }

        #region GeradorImagem
        /// <summary>
        /// Fills the site box for the chosen company index. GerarImagem later reads that box when
        /// it draws the site line.
        /// </summary>
        private void EnderecoSite(int empresa_selecionada)
        {
            switch (empresa_selecionada)
            {
                case 0:
                    { txtSite.Text = "empresa-a.example"; break; }
                case 1:
                    { txtSite.Text = "empresa-b.example"; break; }
                case 2:
                    { txtSite.Text = "empresa-c.example"; break; }
                // Indexes 2 and 3 share the same site text.
                case 3:
                    { txtSite.Text = "empresa-c.example"; break; }
                // Index 4 has no site, so the site line is drawn as empty text.
                case 4:
                    { txtSite.Text = ""; break; }

                // Any index outside 0 to 4 shows the literal "err", for example -1 when nothing is
                // selected.
                default:
                    { txtSite.Text = "err"; break; }
            }
        }

        /// <summary>
        /// Loads the two embedded font files into one PrivateFontCollection. A resource that is not
        /// found is skipped rather than raising an error, so the collection may end up with fewer
        /// families.
        /// </summary>
        public System.Drawing.Text.PrivateFontCollection GerarFont()
        {
            Stream fontStreamMedium = GerarStreamFont("CentraleSansMedium.otf");
            Stream fontStreamMediumItalic = GerarStreamFont("CentraleSansMediumItalic.otf");

            System.Drawing.Text.PrivateFontCollection fonteCustomizada = new System.Drawing.Text.PrivateFontCollection();

            if (fontStreamMedium != null)
            {
                // The whole font resource is copied into unmanaged memory because AddMemoryFont
                // takes a pointer and a length. The collection keeps reading that memory while it is
                // in use, so it is never freed.
                byte[] fontData = new byte[fontStreamMedium.Length];
                fontStreamMedium.Read(fontData, 0, (int)fontStreamMedium.Length);

                IntPtr fontPtr = Marshal.AllocCoTaskMem(fontData.Length);
                Marshal.Copy(fontData, 0, fontPtr, fontData.Length);

                fonteCustomizada.AddMemoryFont(fontPtr, fontData.Length);
            }

            // Same copy-to-unmanaged-memory steps as above, for the second font file.
            if (fontStreamMediumItalic != null)
            {
                byte[] fontData = new byte[fontStreamMediumItalic.Length];
                fontStreamMediumItalic.Read(fontData, 0, (int)fontStreamMediumItalic.Length);

                IntPtr fontPtr = Marshal.AllocCoTaskMem(fontData.Length);
                Marshal.Copy(fontData, 0, fontPtr, fontData.Length);

                fonteCustomizada.AddMemoryFont(fontPtr, fontData.Length);
            }

            return fonteCustomizada;
        }
        /// <summary>
        /// Builds the manifest resource name by putting the namespace and the Resources.Fonts
        /// folder, joined with dots, in front of the file name. GetManifestResourceStream returns
        /// null when no resource has that name.
        /// </summary>
        public Stream GerarStreamFont(string arquivoFonte)
        {
            Assembly assembly = GetType().GetTypeInfo().Assembly;
            string nomeCompleto = "AssinaturaDeEmailNET4.Resources.Fonts." + arquivoFonte;

            Stream stream = assembly.GetManifestResourceStream(nomeCompleto);
            return stream;
        }

        /// <summary>
        /// Same lookup as GerarStreamFont, but in the Images.Espelhos folder, or in Images.Icones
        /// when isIcone is true. GerarImagem uses it only for the icons.
        /// </summary>
        public Stream GerarStream(string arquivo, bool isIcone = false)
        {
            Assembly assembly = GetType().GetTypeInfo().Assembly;

            string nomeCompleto = !isIcone ? "AssinaturaDeEmailNET4.Resources.Images.Espelhos." + arquivo : "AssinaturaDeEmailNET4.Resources.Images.Icones." + arquivo;

            Stream stream = assembly.GetManifestResourceStream(nomeCompleto);
            return stream;
        }

        /// <summary>
        /// Builds a WPF pack URI for a file in the application resources. A TIPO_ARQUIVO value
        /// other than the three constants leaves the URI pointing at the Resources folder itself.
        /// </summary>
        public Uri GerarUri(string nomeArquivo, int TIPO_ARQUIVO)
        {
            string uriString = "pack://application:,,,/Resources/";

            if(TIPO_ARQUIVO == TIPO_ESPELHO)
                uriString += "Images/Espelhos/" + nomeArquivo;
            else if(TIPO_ARQUIVO == TIPO_ICONE)
                uriString += "Images/Icones/" + nomeArquivo;
            else if (TIPO_ARQUIVO == TIPO_FONTE)
                uriString += "Fonts/" + nomeArquivo;

            return new Uri(uriString);
        }

        /// <summary>
        /// Bridges WPF and GDI+. The image is loaded through BitmapImage from the pack URI,
        /// re-encoded to PNG in memory, and read back as a System.Drawing.Bitmap that GerarImagem
        /// can draw on.
        /// </summary>
        public System.Drawing.Bitmap GerarBitmap(Uri uri)
        {
            BitmapImage bitmapImage = new BitmapImage(uri);
            MemoryStream memoryStream = new MemoryStream();
            PngBitmapEncoder encoder = new PngBitmapEncoder();

            encoder.Frames.Add(BitmapFrame.Create(bitmapImage));

            encoder.Save(memoryStream);
            // The MemoryStream is left open, because a GDI+ bitmap built from a stream needs that
            // stream for as long as the bitmap lives.
            return new System.Drawing.Bitmap(memoryStream);
        }

        /// <summary>
        /// Converts a GDI+ bitmap for WPF display. CreateBitmapSourceFromHBitmap copies the pixels,
        /// so callers can dispose the bitmap right after this returns.
        /// </summary>
        public static BitmapSource GerarSourceDeBitmap(System.Drawing.Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap); // sempre libera o handle

            return bitmapSource;
        }

        /// <summary>
        /// Draws the full signature on a fresh copy of the chosen company's background and returns
        /// it. The caller owns the returned bitmap and must dispose it. The method needs an item
        /// selected in pckEmpresas, since it calls ToString on SelectedItem. The phone field gets
        /// the extension appended, for example "(11) 2345-6789  -  Ramal: 42".
        /// </summary>
        public System.Drawing.Bitmap GerarImagem()
        {
            Dados espelho = new Dados()
            {
                nome = txtNome.Text,
                cargo = txtCargo.Text,
                setor = txtSetor.Text,
                email = txtEmail.Text,
                contato = txtContato.Text + (txtRamal.Text.Length > 0 ? "  -  Ramal: " + txtRamal.Text : ""),
                celular = txtCelular.Text,
                empresa = pckEmpresas.SelectedItem.ToString(),
                endereco = txtEndereco.Text,
                site = txtSite.Text
            };

            int empresa_selecionada = pckEmpresas.SelectedIndex;

            // Wraps the address into at most two lines. Words go to the first line while it still
            // fits under 46 characters. Once one word does not fit, divisorLinha keeps every later
            // word, even a short one, on the second line.
            string[] endereco = (espelho?.endereco ?? "").Split(' ');
            string criarLinha1 = "", criarLinha2 = "";
            bool divisorLinha = false;

            foreach (string palavra in endereco)
            { 
                // The check ignores the space added in front of each word, so a line can reach 46
                // characters with that space and 45 once it is trimmed. For words of 20, 20 and 10
                // letters, the line goes 21, then 42, and the third word (42 + 10 = 52) starts
                // line two. A first word of 46 letters or more goes straight to line two, leaving
                // line one empty.
                if(criarLinha1.Length < 46 && ((criarLinha1.Length + palavra.Length) < 46) && !divisorLinha)
                    criarLinha1 += " " + palavra;
                else
                {
                    divisorLinha = true;
                    criarLinha2 += " " + palavra;
                }
            }

            // This drops the leading space that every appended word brings. With an empty address
            // the split yields one empty word, so line one stays a single space and is left as is.
            if (criarLinha1.Length > 1)
            {
                criarLinha1 = criarLinha1.Substring(1);
            }
            if (criarLinha2.Length > 1)
            {
                criarLinha2 = criarLinha2.Substring(1);
            }
            
            // Picks the background, the four icon files and the text colours for each company.
            // Indexes 2 and 3 differ only in their file names, and any other index falls back to
            // the same set as 0.
            switch (empresa_selecionada)
            {
                case 0:
                    {
                        espelho.nomeImg = "espelho_ixrenix.png";
                        espelho.iconContato = "icon_contato_ixrenix.png";
                        espelho.iconCelular = "icon_celular_ixrenix.png";
                        espelho.iconEmail = "icon_email_ixrenix.png";
                        espelho.iconEndereco = "icon_endereco_ixrenix.png";

                        espelho.setCorNome(33, 52, 148);
                        espelho.setCorCargo(63, 82, 176);
                        espelho.setCorOutros(51, 76, 201);
                        espelho.setCorSite(255, 255, 255);
                        break;
                    }
                case 1:
                    {
                        espelho.nomeImg = "espelho_brarivan.png";
                        espelho.iconContato = "icon_contato_brarivan.png";
                        espelho.iconCelular = "icon_celular_brarivan.png";
                        espelho.iconEmail = "icon_email_brarivan.png";
                        espelho.iconEndereco = "icon_endereco_brarivan.png";

                        espelho.setCorNome(24, 128, 123);
                        espelho.setCorCargo(64, 64, 64);
                        espelho.setCorOutros(0, 55, 97);
                        espelho.setCorSite(255, 255, 255);
                        break;
                    }
                case 2:
                    {
                        espelho.nomeImg = "espelho_renbevex.png";
                        espelho.iconContato = "icon_contato_renbevex.png";
                        espelho.iconCelular = "icon_celular_renbevex.png";
                        espelho.iconEmail = "icon_email_renbevex.png";
                        espelho.iconEndereco = "icon_endereco_renbevex.png";

                        espelho.setCorNome(23, 78, 120);
                        espelho.setCorCargo(75, 100, 135);
                        espelho.setCorOutros(70, 62, 101);
                        espelho.setCorSite(255, 255, 255);
                        break;
                    }
                case 3:
                    {
                        espelho.nomeImg = "espelho_renbevexservice.png";
                        espelho.iconContato = "icon_contato_renbevexservice.png";
                        espelho.iconCelular = "icon_celular_renbevexservice.png";
                        espelho.iconEmail = "icon_email_renbevexservice.png";
                        espelho.iconEndereco = "icon_endereco_renbevexservice.png";

                        espelho.setCorNome(23, 78, 120);
                        espelho.setCorCargo(75, 100, 135);
                        espelho.setCorOutros(70, 62, 101);
                        espelho.setCorSite(255, 255, 255);
                        break;
                    }
                case 4:
                    {
                        espelho.nomeImg = "espelho_amazon.png";
                        espelho.iconContato = "icon_contato_amazon.png";
                        espelho.iconCelular = "icon_celular_amazon.png";
                        espelho.iconEmail = "icon_email_amazon.png";
                        espelho.iconEndereco = "icon_endereco_amazon.png";

                        espelho.setCorNome(49, 136, 168);
                        espelho.setCorCargo(128, 130, 133);
                        espelho.setCorOutros(10, 104, 166);
                        espelho.setCorSite(255, 255, 255);
                        break;
                    }
                default:
                    {
                        espelho.nomeImg = "espelho_ixrenix.png";
                        espelho.iconContato = "icon_contato_ixrenix.png";
                        espelho.iconCelular = "icon_celular_ixrenix.png";
                        espelho.iconEmail = "icon_email_ixrenix.png";
                        espelho.iconEndereco = "icon_endereco_ixrenix.png";

                        espelho.setCorNome(33, 52, 148);
                        espelho.setCorCargo(63, 82, 176);
                        espelho.setCorOutros(51, 76, 201);
                        espelho.setCorSite(255, 255, 255);
                        break;
                    }
            }

            // Every call loads a new copy of the background, so nothing drawn by an earlier
            // preview carries over.
            Uri uri = GerarUri(espelho.nomeImg, TIPO_ESPELHO);
            System.Drawing.Bitmap imagem = GerarBitmap(uri);

            DG g = DG.FromImage(imagem);

            // Resets the shared base height. The previous call's offsets would otherwise pile up.
            altura_base = 17;
            int espaco_nome_cargo = 5;
            int espaco_contato = 19, espaco_celular = 19, espaco_email = 19, espaco_endereco = 19, espaco_site = 19;
            string divisor = "   |   ";

            // A one-line address moves the whole block down 8 pixels.
            if (criarLinha2 == "")
                altura_base += 8;

            // Each empty field moves the block down 10 pixels and drops its own 19-pixel step, and
            // the matching flag keeps its icon from being drawn. With phone and mobile empty and a
            // one-line address, altura_base becomes 17 + 8 + 10 + 10 = 45.
            bool contato_preenchido = true, celular_preenchido = true, email_preenchido = true, endereco_preenchido = true;
            if(string.IsNullOrEmpty(espelho?.contato))
            {
                altura_base += 10;
                espaco_contato = 0;
                contato_preenchido = false;
            }
            if(string.IsNullOrEmpty(espelho?.celular))
            {
                altura_base += 10;
                espaco_celular = 0;
                celular_preenchido = false;
            }
            if(string.IsNullOrEmpty(espelho?.email))
            {
                altura_base += 10;
                espaco_email = 0;
                email_preenchido = false;
            }
            if(string.IsNullOrEmpty(espelho?.endereco))
            {
                altura_base += 10;
                espaco_endereco = 0;
                endereco_preenchido = false;
            }

            // The separator appears only when both title and department are filled. Otherwise the
            // filled one is drawn alone, with no stray bar.
            if(string.IsNullOrEmpty(espelho?.setor) || string.IsNullOrEmpty(espelho?.cargo))
                divisor = "";

            pos_nome = new System.Drawing.Point(245, altura_base);
            // The title sits 20 pixels below the line height of the current, possibly shrunk, name
            // font, measured on this image's Graphics.
            pos_cargo = new System.Drawing.Point(248, pos_nome.Y + (int)nomeFont.GetHeight(g) + 20);

            // Worked example with every field filled and a one-line address: altura_base is 17 + 8
            // = 25, so name is at y=25 and, under a 10-pixel name line, title at 55. Phone is at
            // 5 + 55 + 19 = 79, mobile at 98, e-mail at 117, and the address lines at 136 and 155.
            System.Drawing.Point pos_contato = new System.Drawing.Point(267, espaco_nome_cargo + pos_cargo.Y + espaco_contato);
            System.Drawing.Point pos_celular = new System.Drawing.Point(267, pos_contato.Y + espaco_celular);
            System.Drawing.Point pos_email = new System.Drawing.Point(267, pos_celular.Y + espaco_email);
            System.Drawing.Point pos_endereco_1 = new System.Drawing.Point(267, pos_email.Y + espaco_endereco);
            // The second address line sits 19 pixels below the first. This step stays at 19 even
            // when other fields are empty.
            System.Drawing.Point pos_endereco_2 = new System.Drawing.Point(267, pos_endereco_1.Y + espaco_site);

            System.Drawing.SizeF tamanhoTexto = g.MeasureString(espelho.site, siteFont);

            // The site is centred in the image width less 7 pixels. Companies other than 0 also
            // give up 138 pixels on the right. For a 600-pixel-wide background and a 100-pixel
            // site text, x is (593 - 100) / 2 = 246 for company 0, and (593 - 138 - 100) / 2 = 177
            // for the others, truncated toward zero.
            System.Drawing.Rectangle areaTexto = new System.Drawing.Rectangle(0, 0, (imagem.Width - 7), imagem.Height);

            int x;
            if (empresa_selecionada == 0)
                x = (int)(areaTexto.X + (areaTexto.Width - tamanhoTexto.Width) / 2);
            else
                x = (int)(areaTexto.X + (areaTexto.Width - 138 - tamanhoTexto.Width) / 2);

            // The site line always sits at y = 186, whatever the other fields do.
            System.Drawing.Point pos_site = new System.Drawing.Point(x, 186);

            // Icons sit at x = 250, so each 13-pixel icon ends 4 pixels before the text column at
            // 267. Contact icons are 1 pixel below their text line, and the address icon is 3
            // pixels below.
            System.Drawing.Point pos_icon_contato = new System.Drawing.Point(pos_nome.X + 5, pos_contato.Y + 1);
            System.Drawing.Point pos_icon_celular = new System.Drawing.Point(pos_nome.X + 5, pos_celular.Y + 1);
            System.Drawing.Point pos_icon_email = new System.Drawing.Point(pos_nome.X + 5, pos_email.Y + 1);
            System.Drawing.Point pos_icon_endereco = new System.Drawing.Point(pos_nome.X + 5, pos_endereco_1.Y + 3);

            // Empty strings draw nothing, so fields left blank simply leave their slot empty.
            g.DrawString(espelho.nome, nomeFont, espelho.brush_nome, pos_nome);
            g.DrawString(espelho.cargo + divisor + espelho.setor, cargoSetorFont, espelho.brush_cargo, pos_cargo);

            g.DrawString(espelho.contato, outrosFont, espelho.brush_outros, pos_contato);
            g.DrawString(espelho.celular, outrosFont, espelho.brush_outros, pos_celular);
            g.DrawString(espelho.email, outrosFont, espelho.brush_outros, pos_email);
            g.DrawString(criarLinha1, outrosFont, espelho.brush_outros, pos_endereco_1);
            g.DrawString(criarLinha2, outrosFont, espelho.brush_outros, pos_endereco_2);

            g.DrawString(espelho.site, siteFont, espelho.brush_site, pos_site);

            // Icons load from the embedded Icones resources only for filled fields. Each image is
            // disposed right after it is drawn.
            if (contato_preenchido)
            {
                System.Drawing.Image imgIconContato = System.Drawing.Image.FromStream(GerarStream(espelho.iconContato, true));
                g.DrawImage(imgIconContato, new System.Drawing.Rectangle(pos_icon_contato.X, pos_icon_contato.Y, 13, 13));
                imgIconContato.Dispose();
            }
            if (celular_preenchido)
            {
                System.Drawing.Image imgIconCelular = System.Drawing.Image.FromStream(GerarStream(espelho.iconCelular, true));
                g.DrawImage(imgIconCelular, new System.Drawing.Rectangle(pos_icon_celular.X, pos_icon_celular.Y, 13, 13));
                imgIconCelular.Dispose();
            }
            if (email_preenchido)
            {
                System.Drawing.Image imgIconEmail = System.Drawing.Image.FromStream(GerarStream(espelho.iconEmail, true));
                g.DrawImage(imgIconEmail, new System.Drawing.Rectangle(pos_icon_email.X, pos_icon_email.Y, 13, 13));
                imgIconEmail.Dispose();
            }
            if (endereco_preenchido)
            {
                System.Drawing.Image imgIconEndereco = System.Drawing.Image.FromStream(GerarStream(espelho.iconEndereco, true));
                g.DrawImage(imgIconEndereco, new System.Drawing.Rectangle(pos_icon_endereco.X, pos_icon_endereco.Y, 13, 13));
                imgIconEndereco.Dispose();
            }

            // Only the Graphics is released here. The bitmap goes back to the caller.
            g.Dispose();
            return imagem;
        }
        #endregion

        #region animação trocar tema
        /// <summary>
        /// Animates the window, the preview border and the preview panel to new colours over
        /// tempo_anim milliseconds. The window and the panel share one animation, and the border
        /// gets its own target colour.
        /// </summary>
        public void AnimacaoTrocarFundo(Color paraCor, Color paraCorBorderFundoVisualizacao)
        {
            ColorAnimation trocarFundo = new ColorAnimation()
            {
                To = paraCor,
                Duration = TimeSpan.FromMilliseconds(tempo_anim)
            };

            ColorAnimation trocarFundoBorder = new ColorAnimation()
            {
                To = paraCorBorderFundoVisualizacao,
                Duration = TimeSpan.FromMilliseconds(tempo_anim)
            };

            // Garante que o background seja editável
            SolidColorBrush fundoBrushJanela = fundo.Background as SolidColorBrush;
            SolidColorBrush fundoBrushBorder = fundoBordeVisualizar.Background as SolidColorBrush;
            SolidColorBrush fundoBrushPainelVisualizar = painelVisualizar.Background as SolidColorBrush;

            // A frozen brush cannot be animated and would throw, so it is swapped for a new one.
            // That new brush starts white, so the animation runs from white.
            if (fundoBrushJanela == null || fundoBrushJanela.IsFrozen)
            {
                // Cria um novo brush se não existir
                fundoBrushJanela = new SolidColorBrush(System.Windows.Media.Colors.White);
                fundo.Background = fundoBrushJanela;
            }
            else if (fundoBrushJanela.IsSealed)
            {
                // Clona o brush se estiver "selado"
                fundoBrushJanela = fundoBrushJanela.Clone();
                fundo.Background = fundoBrushJanela;
            }

            if (fundoBrushBorder == null || fundoBrushBorder.IsFrozen)
            {
                // Cria um novo brush se não existir
                fundoBrushBorder = new SolidColorBrush(System.Windows.Media.Colors.White);
                fundoBordeVisualizar.Background = fundoBrushBorder;
            }
            else if (fundoBrushBorder.IsSealed)
            {
                // Clona o brush se estiver "selado"
                fundoBrushBorder = fundoBrushBorder.Clone();
                fundoBordeVisualizar.Background = fundoBrushBorder;
            }

            if (fundoBrushPainelVisualizar == null || fundoBrushPainelVisualizar.IsFrozen)
            {
                // Cria um novo brush se não existir
                fundoBrushPainelVisualizar = new SolidColorBrush(System.Windows.Media.Colors.White);
                painelVisualizar.Background = fundoBrushPainelVisualizar;
            }
            else if (fundoBrushPainelVisualizar.IsSealed)
            {
                // Clona o brush se estiver "selado"
                fundoBrushPainelVisualizar = fundoBrushPainelVisualizar.Clone();
                painelVisualizar.Background = fundoBrushPainelVisualizar;
            }

            // Each animation starts from the brush's current colour, because only To is set. This
            // lets a theme switch made mid-animation carry on smoothly.
            fundoBrushJanela.BeginAnimation(SolidColorBrush.ColorProperty, trocarFundo);
            fundoBrushBorder.BeginAnimation(SolidColorBrush.ColorProperty, trocarFundoBorder);
            fundoBrushPainelVisualizar.BeginAnimation(SolidColorBrush.ColorProperty, trocarFundo);
        }
        #endregion

        #region funçoes de interface
        /// <summary>
        /// Crossfades the preview. Opacity goes to 0 in 0.2 s, the new image is set while the
        /// preview is invisible, then it fades back in over 0.2 s.
        /// </summary>
        public void FadeImagens(System.Windows.Media.Imaging.BitmapSource bitmapImage)
        {
            // Fade OUT
            DoubleAnimation fadeOut = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.2)));

            fadeOut.Completed += (s, args) =>
            {
                imgAssinatura.Source = bitmapImage;

                // Fade IN
                DoubleAnimation fadeIn = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.2)));
                imgAssinatura.BeginAnimation(Image.OpacityProperty, fadeIn);
            };

            imgAssinatura.BeginAnimation(Image.OpacityProperty, fadeOut);
        }
        /// <summary>
        /// Redraws the signature and shows it. A fade is used only when isEmpresa is true, which
        /// happens on a company change. Text edits swap the image at once, so typing does not
        /// flicker.
        /// </summary>
        public void AtualizarRascunho(bool isEmpresa)
        {
            System.Drawing.Bitmap imagem = GerarImagem();
            // The BitmapSource holds its own pixel copy, so the GDI+ bitmap can be freed right
            // away.
            System.Windows.Media.Imaging.BitmapSource bitmapImage = GerarSourceDeBitmap(imagem);
            imagem.Dispose();
            if (isEmpresa)
                FadeImagens(bitmapImage);
            else
                imgAssinatura.Source = bitmapImage;
        }

        /// <summary>
        /// Animates the preview's scale around its current value, so leaving before the zoom-in
        /// ends reverses from where it got to. RenderTransform must be a ScaleTransform, or the
        /// cast throws.
        /// </summary>
        private void ZoomImagem(double scale)
        {
            var st = (ScaleTransform)imgPainelVisualizar.RenderTransform;

            var scaleXAnim = new DoubleAnimation
            {
                To = scale,
                Duration = TimeSpan.FromMilliseconds(200)
            };
            var scaleYAnim = new DoubleAnimation
            {
                To = scale,
                Duration = TimeSpan.FromMilliseconds(200)
            };

            st.BeginAnimation(ScaleTransform.ScaleXProperty, scaleXAnim);
            st.BeginAnimation(ScaleTransform.ScaleYProperty, scaleYAnim);
        }

        /// <summary>
        /// Replaces every character not allowed in Windows file names with '_'. For example
        /// "Ana/Lima" becomes "Ana_Lima", and an empty name stays empty.
        /// </summary>
        public static string RemoverCaracteresInvalidos(string nomeArquivo)
        {
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                nomeArquivo = nomeArquivo.Replace(c, '_');
            }
            return nomeArquivo;
        }

        /// <summary>
        /// Shrinks the font 0.1 point at a time until the text fits larghuraMaxima pixels or the
        /// size is no longer above 1. Going from 6.6 to 5.5 takes 11 passes. The result is either
        /// fonteBase itself or a new Font that the caller must dispose.
        /// </summary>
        public System.Drawing.Font AjustarFonteParaBitmap(DG g, string texto, int larguraMaxima, System.Drawing.Font fonteBase)
        {
            System.Drawing.Font fonteAtual = fonteBase;

            // Mede o tamanho do texto com a fonte atual
            var medida = g.MeasureString(texto, fonteAtual);

            // Diminui a fonte até caber no espaço
            while (medida.Width > larguraMaxima && fonteAtual.Size > 1)
            {
                // Fonts made in earlier passes are disposed as they are replaced. The caller's
                // fonteBase is never disposed.
                System.Drawing.Font fonteAnterior = fonteAtual;
                fonteAtual = new System.Drawing.Font(fonteAtual.FontFamily, fonteAtual.Size - 0.1f, fonteAtual.Style);
                if (fonteAnterior != fonteBase)
                    fonteAnterior.Dispose();
                medida = g.MeasureString(texto, fonteAtual);
            }

            return fonteAtual;
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Rebuilds the phone mask from the digits alone, at most 11 of them. Ten digits
        /// "1123456789" become "(11) 2345-6789", and eleven digits "11923456789" become "(11)
        /// 92345-6789". Other counts are shown as bare digits, so a backspace from ten digits to
        /// nine drops the mask.
        /// </summary>
        private void txtContato_TextChanged(object sender, TextChangedEventArgs e)
        {
            var txt = (TextBox)sender;
            txt.TextChanged -= txtContato_TextChanged; // evita loop infinito

            // Remove tudo que não é número
            string digitosApenas = new string(txt.Text.Where(char.IsDigit).ToArray());

            // Limita a 11 dígitos
            if (digitosApenas.Length > 11)
                digitosApenas = digitosApenas.Substring(0, 11);

            string novaMascara = digitosApenas;

            if (digitosApenas.Length == 10)
                novaMascara = $"({digitosApenas.Substring(0, 2)}) {digitosApenas.Substring(2, 4)}-{digitosApenas.Substring(6)}";
            else if (digitosApenas.Length >= 11)
                novaMascara = $"({digitosApenas.Substring(0, 2)}) {digitosApenas.Substring(2, 5)}-{digitosApenas.Substring(7)}";

            txt.Text = novaMascara;
            txt.CaretIndex = txt.Text.Length; // cursor sempre no final

            // The handler is attached again only after Text and CaretIndex are set. The redraw
            // then reads the final masked value.
            txt.TextChanged += txtContato_TextChanged;
            AtualizarRascunho(false);
        }

        /// <summary>
        /// Blocks typed non-digit characters. Pasted text skips this step, but TextChanged strips
        /// anything that is not a digit.
        /// </summary>
        private void txtContato_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Só aceita se o caractere for dígito
            e.Handled = !e.Text.All(char.IsDigit);
        }
        /// <summary>
        /// Space is blocked here because a WPF TextBox does not send it through PreviewTextInput.
        /// </summary>
        private void txtContato_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }

        private void txtSite_LostFocus(object sender, RoutedEventArgs e)
        {
            AtualizarRascunho(false);
        }
        /// <summary>
        /// Shared handler that redraws the preview on any change of a plain text field.
        /// </summary>
        private void txtPadrao_TextChanged(object sender, TextChangedEventArgs e)
        {
            AtualizarRascunho(false);
        }

        /// <summary>
        /// Lowercases the e-mail only when focus leaves. Doing it while typing would fight with the
        /// caret.
        /// </summary>
        private void txtEmail_LostFocus(object sender, RoutedEventArgs e)
        {
            txtEmail.Text = txtEmail.Text.ToLower();

            txtEmail.CaretIndex = txtEmail.Text.Length;
            AtualizarRascunho(false);
        }

        /// <summary>
        /// The site box has to be updated before the redraw, because GerarImagem reads
        /// txtSite.Text.
        /// </summary>
        private void pckEmpresas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int empresa_selecionada = pckEmpresas.SelectedIndex;

            EnderecoSite(empresa_selecionada);
            // Any exception from the redraw is dropped, and the preview keeps its previous image.
            try
            {
                AtualizarRascunho(true);
            }
            catch(Exception err)
            {
            }
        }
        /// <summary>
        /// DragMove works only while the left button is down, hence the check.
        /// </summary>
        private void barra_superior_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// Refreshes the small preview and draws a separate copy for the enlarged panel. The panel
        /// is made visible before its opacity fades in from 0.
        /// </summary>
        private void btnVisualizar_Click(object sender, RoutedEventArgs e)
        {
            AtualizarRascunho(false);
            System.Drawing.Bitmap imagem = GerarImagem();
            imgPainelVisualizar.Source = GerarSourceDeBitmap(imagem);
            imagem.Dispose();

            fundoVisualizar.Visibility = Visibility.Visible;

            DoubleAnimation anim = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
            };

            fundoVisualizar.BeginAnimation(OpacityProperty, anim);
        }
        /// <summary>
        /// Toggles between Visible and Hidden, so the help label keeps its layout space when
        /// hidden.
        /// </summary>
        private void btnInfoContato_Click(object sender, RoutedEventArgs e)
        {
            lblInfoContato.Visibility = lblInfoContato.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }
        private void btnInfoCelular_Click(object sender, RoutedEventArgs e)
        {
            lblInfoCelular.Visibility = lblInfoCelular.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Switches the theme: it changes the icon and the foreground brushes at once, and animates
        /// the backgrounds. Dark mode uses white text and light mode uses blue text. The preview
        /// border gets a translucent black or white.
        /// </summary>
        private void btnTema_Click(object sender, RoutedEventArgs e)
        {
            if (tema_claro)
            {
                // trocar tema para escuro
                tema_claro = false;
                imgBtnTema.Source = new System.Windows.Media.Imaging.BitmapImage(GerarUri("icon_tema_escuro.png", TIPO_ICONE));
                btnTema.Background = branco_btn;

                lblTitulo.Foreground = branco_btn;
                lblInstrucao.Foreground = branco_btn;

                lblInfo1Visualizar.Foreground = branco_btn;
                lblInfo2Visualizar.Foreground = branco_btn;

                AnimacaoTrocarFundo(escuro_fundo, (Color)ColorConverter.ConvertFromString("#AA000000"));
            }
            else
            {
                // trocar tema para claro
                tema_claro = true;
                imgBtnTema.Source = new System.Windows.Media.Imaging.BitmapImage(GerarUri("icon_tema_branco.png", TIPO_ICONE));
                btnTema.Background = azul_btn;

                lblTitulo.Foreground = azul_btn;
                lblInstrucao.Foreground = azul_btn;

                lblInfo1Visualizar.Foreground = azul_btn;
                lblInfo2Visualizar.Foreground = azul_btn;

                AnimacaoTrocarFundo(branco_fundo, (Color)ColorConverter.ConvertFromString("#AAffffff"));
            }
        }

        /// <summary>
        /// Fades the preview overlay out. It stays visible and hit-testable until the animation
        /// ends.
        /// </summary>
        private void btnFecharVisualizacao_Click(object sender, RoutedEventArgs e)
        {
            DoubleAnimation anim = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
            };

            anim.Completed += (a, _) =>
            {
                // Só esconde depois que terminar a animação
                fundoVisualizar.Visibility = Visibility.Collapsed;
            };

            fundoVisualizar.BeginAnimation(OpacityProperty, anim);
        }
        private void btnMinimizar_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Closes the save panel the same way as the preview overlay: fade first, collapse after.
        /// </summary>
        private void btnFecharSalvar_Click(object sender, RoutedEventArgs e)
        {
            DoubleAnimation anim = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
            };

            anim.Completed += (s, _) =>
            {
                // Só esconde depois que terminar a animação
                painelSalvar.Visibility = Visibility.Collapsed;
            };
            painelSalvar.BeginAnimation(OpacityProperty, anim);
        }
        /// <summary>
        /// Saves the signature PNG to the desktop without overwriting anything. The name is tried
        /// as "Nome.png", then "Nome (1).png", "Nome (2).png" and so on, until a free one is found.
        /// After saving, the file name is shown on the panel split over two short lines.
        /// </summary>
        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            string nome = RemoverCaracteresInvalidos(txtNome.Text);
            string nomeArquivo = nome + ".png";
            string caminho = System.IO.Path.Combine(desktopPath, nomeArquivo);

            int count = 1;
            while (System.IO.File.Exists(caminho))
            {
                caminho = System.IO.Path.Combine(desktopPath, nome + $" ({count}).png");
                nomeArquivo = nome + $" ({count}).png";
                count++;
            }

            // A fresh image is drawn for the file, and the same BitmapSource goes to both the
            // preview and the thumbnail.
            System.Drawing.Bitmap bitmapRascunho = GerarImagem();
            System.Windows.Media.ImageSource bitmap = GerarSourceDeBitmap(bitmapRascunho);
            imgAssinatura.Source = bitmap;

            bitmapRascunho.Save(caminho);
            bitmapRascunho.Dispose();
            miniaturaAssinatura.Source = bitmap;

            // Fits the file name, suffix included, into two lines of under 14 characters each.
            // Take "Maria Souza Lima.png": "Maria" and then "Souza" fill line one (11 characters).
            // "Lima.png" would make 19, so it goes to line two with a leading space.
            string[] dividir = nomeArquivo.Split(' ');
            string linha1 = "", linha2 = "";

            bool divisor = false;
            foreach (string palavra in dividir)
            {
                // A first word over 14 characters becomes its first 11 characters plus "...".
                // Every later word then goes to line two.
                if (dividir[0].Length > 14 && !divisor)
                {
                    linha1 = palavra.Substring(0, 11) + "...";
                    divisor = true;
                }
                else if ((linha1.Length < 14) && ((linha1.Length + palavra.Length) < 14) && !divisor)
                {
                    if (linha1.Length > 0)
                    {
                        linha1 += " ";
                    }

                    linha1 += palavra;
                }
                else
                {
                    // When the next word would push line two past 14 characters, that word is
                    // appended, the line is cut to 11 characters plus "...", and the loop stops.
                    if (linha2.Length + palavra.Length > 14)
                    {
                        if (linha2.Length > 0)
                        {
                            linha2 += " ";
                        }

                        linha2 += palavra;
                        linha2 = linha2.Substring(0, 11) + "...";

                        break;
                    }
                    else
                    {
                        linha2 += " " + palavra;
                        divisor = true;
                    }
                }
            }

            lbl1NomeAssinaturaSalvar.Content = linha1;

            // The second label is hidden, not collapsed, so a one-line name keeps the panel's
            // layout.
            if (linha2.Length > 0)
            {
                lbl2NomeAssinaturaSalvar.Content = linha2;
                lbl2NomeAssinaturaSalvar.Visibility = Visibility.Visible;
            }
            else
            {
                lbl2NomeAssinaturaSalvar.Visibility = Visibility.Hidden;
            }

            painelSalvar.Visibility = Visibility.Visible;

            DoubleAnimation anim = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
            };
            painelSalvar.BeginAnimation(OpacityProperty, anim);
        }

        /// <summary>
        /// Environment.Exit ends the process at once, without the usual window closing sequence.
        /// </summary>
        private void btnFechar_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Empties every input except the site, then redraws.
        /// </summary>
        private void btnLimpar_Click(object sender, RoutedEventArgs e)
        {
            txtNome.Text = "";
            txtSetor.Text = "";
            txtEmail.Text = "";
            txtCargo.Text = "";
            txtContato.Text = "";
            txtRamal.Text = "";
            txtCelular.Text = "";
            txtEndereco.Text = "";

            // Setting the same index again would not raise SelectionChanged. Moving to the next
            // index and back makes EnderecoSite restore the site text.
            int empresa = pckEmpresas.SelectedIndex;
            pckEmpresas.SelectedIndex = empresa + 1;
            pckEmpresas.SelectedIndex = empresa;

            txtNome.Focus();
            AtualizarRascunho(false);
        }

        /// <summary>
        /// Hovering zooms the enlarged preview to 1.7 times, and leaving returns it to 1.0.
        /// </summary>
        private void imgPainelVisualizar_MouseEnter(object sender, MouseEventArgs e)
        {
            ZoomImagem(1.7);
        }

        private void imgPainelVisualizar_MouseLeave(object sender, MouseEventArgs e)
        {
            ZoomImagem(1.0);
        }

        /// <summary>
        /// Puts the caret at the end so typing appends to the pre-filled site.
        /// </summary>
        private void txtSite_GotFocus(object sender, RoutedEventArgs e)
        {
            txtSite.CaretIndex = txtSite.Text.Length;
        }

        /// <summary>
        /// Shows the developer label and fades it in. MouseLeave fades it out and hides it once the
        /// fade ends.
        /// </summary>
        private void btnVersao_MouseEnter(object sender, MouseEventArgs e)
        {
            lblDev.Visibility = Visibility.Visible;

             DoubleAnimation anim = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(300),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
            };

            lblDev.BeginAnimation(OpacityProperty, anim);
        }

        private void btnVersao_MouseLeave(object sender, MouseEventArgs e)
        {
            DoubleAnimation anim = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
            };

            anim.Completed += (s, _) =>
            {
                // Só esconde depois que terminar a animação
                lblDev.Visibility = Visibility.Hidden;
            };

            lblDev.BeginAnimation(OpacityProperty, anim);
        }

        /// <summary>
        /// On every name edit, this updates the 27-character counter, resizes the name font to fit
        /// 110 pixels, moves the title under it, and redraws.
        /// </summary>
        private void txtNome_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textoValor = txtNome.Text;
            // The 600 by 200 bitmap exists only to provide a Graphics for measuring text, and it
            // is freed right after.
            System.Drawing.Bitmap rascunho = new System.Drawing.Bitmap(600, 200);
            DG criarG = DG.FromImage(rascunho);

            lblTamMaxNome.Content = "Tamanho máximo (" + textoValor.Length + "/27)";
            // Disposes the old shrunk font before it is replaced. refNomeFont is kept, since it is
            // the base that every new fit starts from.
            if (nomeFont != refNomeFont)
                nomeFont.Dispose();
            nomeFont = AjustarFonteParaBitmap(criarG, textoValor, 110, refNomeFont);
            criarG.Dispose();
            rascunho.Dispose();

            // At 27 characters or more the counter turns red and the text is cut to 27. Setting
            // Text again raises this handler once more with the shortened value.
            if (textoValor.Length >= 27)
            {
                lblTamMaxNome.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFromString("#ffC03632");
                txtNome.Text = textoValor.Substring(0, 27);
                txtNome.CaretIndex = textoValor.Length;
            }
            else
            {
                lblTamMaxNome.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFromString("#ff1F3662");
            }

            // Keeps the title 20 pixels below the line height of the newly fitted name font.
            pos_cargo = new System.Drawing.Point(248, pos_nome.Y + (int)nomeFont.GetHeight() + 20);
            AtualizarRascunho(false);
        }
        #endregion
    }
}
