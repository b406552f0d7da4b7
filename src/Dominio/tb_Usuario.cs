/*
 * Entity for a login account. PasswordHash is CreatePasswordHash of the password followed by
 * SaltKey, and AccountModel.login recomputes it to compare. UsuarioRepositorioEF stamps
 * DataCriacao on insert, and CreateGuidByUserID writes SenhaGuid.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dominio
{
    public class tb_Usuario
    {
        [Key]
        public int UsuarioID { get; set; }
        public int UsuarioTipoID { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Login { get; set; }
        public string PasswordHash { get; set; }
        public string SaltKey { get; set; }
        public Guid GUID { get; set; }
        public Guid? SenhaGuid { get; set; }
        public bool Deletado { get; set; }
        public DateTime DataCriacao { get; set; }
    }
}
