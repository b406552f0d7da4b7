using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dominio
{
    public class tb_ProdutoRelacionado
    {
        [Key]
        public int ProdutoRelacionadoID { get; set; }
        public int ProdutoID { get; set; }
        public int RelacaoProdutoID { get; set; }
    }
}
