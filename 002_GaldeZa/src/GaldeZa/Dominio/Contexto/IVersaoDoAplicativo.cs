/*
 * Marker contract for the application's version; it declares no members.
 */
namespace GaldeZa.Dominio.Contexto
{
    public interface IVersaoDoAplicativo
    {
    }
}
