using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dominio
{
    public class tb_Categoria
    {
        [Key]
        public int CategoriaID { get; set; }
        public string Nome { get; set; }
        public string SEUrl { get; set; }
        public bool Publicado { get; set; }
        public int Ordem { get; set; }
    }
}
