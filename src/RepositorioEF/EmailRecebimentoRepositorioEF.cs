/*
 * Gathers what sending one email type needs: the SMTP account, through the out parameter, and the
 * recipient rows for that type.
 */
using System.Collections.Generic;
using System.Linq;
using Dominio;
using Microsoft.EntityFrameworkCore;

namespace RepositorioEF
{
    public class EmailRecebimentoRepositorioEF : RepositorioBase<tb_EmailRecebimento>
    {
        protected override IQueryable<tb_EmailRecebimento> Consulta()
        {
            return contexto.EmailRecebimento.Include(x => x.tb_EmailTipo);
        }

        public List<tb_EmailRecebimento> EmailsRecebimentoSend(int tipo, out ConfigEmailType config)
        {
            // a conta que envia por este tipo vem primeiro; sem ela, a primeira conta
            var envio = contexto.EmailEnvio.OrderByDescending(x => x.tb_EmailTipo.Any(y => y.EmailTipoID == tipo)).ThenBy(x => x.EmailEnvioID).FirstOrDefault();
            // Take accounts 2 and 5, where only 5 is linked to type 3: tipo 3 picks account 5 and
            // tipo 4 picks account 2. With no accounts at all, the config comes back empty.
            config = EmailEnvioRepositorioEF.DadosSmtp(envio);
            return contexto.EmailRecebimento.Where(x => x.EmailTipoID == tipo).ToList();
        }
    }
}
