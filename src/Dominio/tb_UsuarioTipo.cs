/*
 * Entity for a user type; Global.asax seeds id 1 as Administrador.
 */
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_UsuarioTipo
    {
        [Key]
        public int UsuarioTipoID { get; set; }
        public string Nome { get; set; }
    }
}
