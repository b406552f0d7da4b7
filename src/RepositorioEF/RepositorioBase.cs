/*
 * Generic repository for one entity type, where each instance owns its own Contexto. Reads go
 * through Consulta, which subclasses override to add Include. Writes go through SalvarRetorno,
 * which inserts when the int key is 0, otherwise updates, and saves immediately. The key property
 * is found in the EF model rather than by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;

namespace RepositorioEF
{
    public abstract class RepositorioBase<T> where T : class
    {
        protected readonly Contexto contexto = new Contexto();

        protected virtual IQueryable<T> Consulta()
        {
            return contexto.Set<T>();
        }

        private PropertyInfo Chave
        {
            // Takes the first key property; the int casts below rely on it being an int.
            get { return contexto.Model.FindEntityType(typeof(T)).FindPrimaryKey().Properties[0].PropertyInfo; }
        }

        public IQueryable<T> ListarTodos()
        {
            return Consulta();
        }

        public T ListarPorId(string id)
        {
            // Non-numeric text throws FormatException, and a null id converts to 0.
            int valor = Convert.ToInt32(id);
            string nome = Chave.Name;
            return Consulta().FirstOrDefault(x => EF.Property<int>(x, nome) == valor);
        }

        public void Salvar(T item)
        {
            SalvarRetorno(item);
        }

        public virtual int SalvarRetorno(T item)
        {
            var chave = Chave;
            int id = (int)chave.GetValue(item);
            if (id == 0)
                contexto.Set<T>().Add(item);
            else if (contexto.Entry(item).State == EntityState.Detached)
            {
                // o item veio de um formulário: a linha pode já estar carregada neste contexto
                var carregado = contexto.Set<T>().Local.FirstOrDefault(x => (int)chave.GetValue(x) == id);
                // Copying values onto the tracked instance avoids attaching a second instance with
                // the same key, which EF Core rejects; untracked rows are marked Modified so every
                // column is written.
                if (carregado != null)
                    contexto.Entry(carregado).CurrentValues.SetValues(item);
                else
                    contexto.Entry(item).State = EntityState.Modified;
            }
            contexto.SaveChanges();
            return (int)chave.GetValue(item);
        }

        public void Excluir(T item)
        {
            contexto.Set<T>().Remove(item);
            contexto.SaveChanges();
        }
    }
}
