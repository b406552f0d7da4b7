using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dominio
{
    public class tb_UsuarioTipo
    {
        [Key]
        public int UsuarioTipoID { get; set; }
        public string Nome { get; set; }
    }
}
