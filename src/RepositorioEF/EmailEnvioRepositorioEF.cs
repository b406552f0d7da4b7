/*
 * Reads SMTP accounts. Every base-class query includes the linked email types, and
 * RetornaDadosSmtpId copies one account's fields into a ConfigEmailType.
 */
using System.Linq;
using Dominio;
using Microsoft.EntityFrameworkCore;

namespace RepositorioEF
{
    public class EmailEnvioRepositorioEF : RepositorioBase<tb_EmailEnvio>
    {
        protected override IQueryable<tb_EmailEnvio> Consulta()
        {
            return contexto.EmailEnvio.Include(x => x.tb_EmailTipo);
        }

        public ConfigEmailType RetornaDadosSmtpId(int id)
        {
            return DadosSmtp(contexto.EmailEnvio.Find(id));
        }

        internal static ConfigEmailType DadosSmtp(tb_EmailEnvio envio)
        {
            // A missing account gives an empty config rather than null, and EmailTemplateID is
            // left unset in either case.
            if (envio == null)
                return new ConfigEmailType();
            return new ConfigEmailType
            {
                Email = envio.Email,
                Host = envio.Host,
                Porta = envio.Porta,
                Usuario = envio.Usuario,
                Senha = envio.Senha,
                SSL = envio.SSL
            };
        }
    }
}
