/*
 * StatusEnum names no values, so an instance is either the default zero or a cast.
 */
namespace GaldeZa.Dominio.Bpe.Enumeradores
{
    public enum StatusEnum
    {
    }
}
