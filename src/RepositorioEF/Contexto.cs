/*
 * Defines the Entity Framework Core context over PostgreSQL, with one DbSet per entity, and reads
 * the connection string named Contexto each time a context is configured. OnModelCreating
 * lowercases every table and column name. Hand-written SQL, such as the tests' queries, can
 * therefore use unquoted names like tb_produto and produtoid.
 */
using System.Configuration;
using Dominio;
using Microsoft.EntityFrameworkCore;

namespace RepositorioEF
{
    public class Contexto : DbContext
    {
        public DbSet<tb_Categoria> Categoria { get; set; }
        public DbSet<tb_Produto> Produto { get; set; }
        public DbSet<tb_ProdutoImagem> ProdutoImagem { get; set; }
        public DbSet<tb_ProdutoRelacionado> ProdutoRelacionado { get; set; }
        public DbSet<tb_Download> Download { get; set; }
        public DbSet<tb_Usuario> Usuario { get; set; }
        public DbSet<tb_UsuarioTipo> UsuarioTipo { get; set; }
        public DbSet<tb_Log> Log { get; set; }
        public DbSet<tb_EmailEnvio> EmailEnvio { get; set; }
        public DbSet<tb_EmailTipo> EmailTipo { get; set; }
        public DbSet<tb_EmailRecebimento> EmailRecebimento { get; set; }
        public DbSet<tb_EmailTemplate> EmailTemplate { get; set; }
        public DbSet<tb_Rastreamento> Rastreamento { get; set; }
        public DbSet<tb_ContatoPopup> ContatoPopup { get; set; }
        public DbSet<tb_ContatoPopupBlog> ContatoPopupBlog { get; set; }
        public DbSet<tb_NewsletterBlog> NewsletterBlog { get; set; }
        public DbSet<tb_Sac> Sac { get; set; }
        public DbSet<tb_Revenda> Revenda { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // If the Contexto connection string is absent, the indexer yields null and this line
            // throws.
            optionsBuilder.UseNpgsql(ConfigurationManager.ConnectionStrings["Contexto"].ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // PostgreSQL guarda em minúsculas os nomes sem aspas do SQL escrito à mão
            foreach (var entidade in modelBuilder.Model.GetEntityTypes())
            {
                // Table names come from the CLR class name and not from the DbSet name, so
                // tb_Produto maps to tb_produto rather than Produto.
                entidade.SetTableName(entidade.ClrType.Name.ToLower());
                // Each column keeps its mapped name, lowercased, so CategoriaID becomes
                // categoriaid.
                foreach (var propriedade in entidade.GetProperties())
                    propriedade.SetColumnName(propriedade.GetColumnName().ToLower());
            }
        }
    }
}
