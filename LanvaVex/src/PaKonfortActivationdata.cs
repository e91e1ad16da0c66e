/*
 * Fields of the activation form that OnActivate copies from the main window.
 */
namespace LanvaVex
{
    public class PaKonfortActivationdata
    {
        public string Serial;
        public string Cliente;
        public string PIva;
        public bool RichiediDidattica;
        public string PostalCode;
        public string CountryCode;
    }
}
