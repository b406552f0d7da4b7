/*
 * Writes an audit row for an action on an object, tagged with the user id and optional login and
 * stamped with the local time.
 */
using System;
using Dominio;
using Microsoft.EntityFrameworkCore;

namespace RepositorioEF
{
    public class LogRepositorioEF : RepositorioBase<tb_Log>
    {
        public void GerarLog(string acao, object objeto, int usuarioID, string login = null)
        {
            string descricao = null;
            if (objeto != null)
            {
                // For a mapped entity the key value is appended, so a tb_Categoria with key 12
                // logs "tb_Categoria 12"; unmapped types log only the class name, and null logs no
                // object.
                var tipo = contexto.Model.FindEntityType(objeto.GetType());
                descricao = objeto.GetType().Name;
                if (tipo != null)
                    descricao += " " + tipo.FindPrimaryKey().Properties[0].PropertyInfo.GetValue(objeto);
            }
            Salvar(new tb_Log { Acao = acao, Objeto = descricao, UsuarioID = usuarioID, Login = login, DataCriacao = DateTime.Now });
        }
    }
}
