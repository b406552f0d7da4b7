/*
 * Carries the SMTP account settings, plus an optional template id, that Library.SendMail reads to
 * send one message.
 */
namespace Dominio
{
    public class ConfigEmailType
    {
        public string Email { get; set; }
        public string Host { get; set; }
        public int Porta { get; set; }
        public string Usuario { get; set; }
        public string Senha { get; set; }
        public bool SSL { get; set; }
        public string EmailTemplateID { get; set; }
    }
}
