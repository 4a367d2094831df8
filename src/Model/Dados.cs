/*
 * Holds text values, image and icon names, and four text colours as public brushes. Each colour
 * set method turns red, green and blue values into an opaque solid brush.
 */
using System.Drawing;

namespace AssinaturaDeEmailNET4.Model
{
    class Dados
    {
        public string nome { get; set; }
        public string cargo { get; set; }
        public string setor { get; set; }
        public string contato { get; set; }
        public string celular { get; set; }
        public string email { get; set; }
        public string empresa { get; set; }
        public string endereco { get; set; }
        public string site { get; set; }

        /// <summary>
        /// These brush fields are null until the matching set method runs.
        /// </summary>
        public SolidBrush brush_nome;
        public SolidBrush brush_cargo;
        public SolidBrush brush_outros;
        public SolidBrush brush_site;
        /// <summary>
        /// Only stored here; nothing in this class reads it.
        /// </summary>
        public string nomeImg { get; set; }

        public string iconContato { get; set; }
        public string iconCelular { get; set; }
        public string iconEmail { get; set; }
        public string iconEndereco { get; set; }

        public void setCorNome(int red, int green, int blue)
        {
            // Alpha is fixed at 255, so the colour is fully opaque. Color.FromArgb throws
            // ArgumentException for any component outside 0 to 255, such as red 256. Each call
            // replaces the stored brush.
            brush_nome = new SolidBrush(Color.FromArgb(255, red, green, blue));
        }
        public void setCorCargo(int red, int green, int blue)
        {
            brush_cargo = new SolidBrush(Color.FromArgb(255, red, green, blue));
        }
        public void setCorOutros(int red, int green, int blue)
        {
            brush_outros = new SolidBrush(Color.FromArgb(255, red, green, blue));
        }
        public void setCorSite(int red, int green, int blue)
        {
            brush_site = new SolidBrush(Color.FromArgb(255, red, green, blue));
        }
    }
}
