/*
 * User repository that stamps DataCriacao with the local time, only on insert, when UsuarioID is
 * 0.
 */
using System;
using Dominio;

namespace RepositorioEF
{
    public class UsuarioRepositorioEF : RepositorioBase<tb_Usuario>
    {
        public override int SalvarRetorno(tb_Usuario item)
        {
            if (item.UsuarioID == 0)
                item.DataCriacao = DateTime.Now;
            return base.SalvarRetorno(item);
        }
    }
}
