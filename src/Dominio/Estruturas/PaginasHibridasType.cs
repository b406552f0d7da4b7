/*
 * Plain data holder for one page entry: its order, id, type, group, URL and Portugues text.
 */
namespace Dominio.Estruturas
{
    public class PaginasHibridasType
    {
        public int Ordem { get; set; }
        public string ID { get; set; }
        public string Tipo { get; set; }
        public string Grupo { get; set; }
        public string Url { get; set; }
        public string Portugues { get; set; }
    }
}
