// Stand-in for the nopCommerce host: Nop.Data, one SQLite database through linq2db, and plug-in
// tables created by FluentMigrator from the plug-ins' own migrations and entity builders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using FluentMigrator.Runner;
using LinqToDB;
using LinqToDB.Data;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;

namespace Nop.Data
{
    /// <summary>Where the database is.</summary>
    public class DataSettings
    {
        /// <summary>
        /// linq2db connections, host table creation and FluentMigrator runs all use one SQLite
        /// connection string. EntityRepository reads and writes straight through linq2db, without
        /// the caching and entity events of nopCommerce's repository.
        /// </summary>
        public DataSettings(string connectionString) => ConnectionString = connectionString;

        public string ConnectionString { get; }

        /// <summary>Creates a table for every host entity of this stand-in.</summary>
        public void CreateHostTables()
        {
            using var db = new NopDataConnection(this);
            var createTable = typeof(DataExtensions).GetMethods()
                .First(m => m.Name == nameof(DataExtensions.CreateTable) && m.GetParameters()[0].ParameterType == typeof(IDataContext));
            foreach (var type in typeof(BaseEntity).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(BaseEntity)) && !t.IsAbstract))
            {
                var method = createTable.MakeGenericMethod(type);
                method.Invoke(null, method.GetParameters().Select((p, i) => i == 0 ? db : p.DefaultValue).ToArray());
            }
        }
    }

    public class NopDataConnection : DataConnection
    {
        public NopDataConnection(DataSettings settings)
            : base(new DataOptions().UseSQLite(settings.ConnectionString, LinqToDB.DataProvider.SQLite.SQLiteProvider.Microsoft))
        {
        }
    }

    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task<TEntity> GetByIdAsync(int? id);
        Task InsertAsync(TEntity entity);
        Task UpdateAsync(TEntity entity);
        Task DeleteAsync(TEntity entity);
    }

    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly NopDataConnection _db;

        public EntityRepository(NopDataConnection db) => _db = db;

        public IQueryable<TEntity> Table => _db.GetTable<TEntity>();

        public async Task<TEntity> GetByIdAsync(int? id) =>
            id is null ? null : await Table.FirstOrDefaultAsync(e => e.Id == id.Value);

        public async Task InsertAsync(TEntity entity) =>
            entity.Id = await _db.InsertWithInt32IdentityAsync(entity);

        public async Task UpdateAsync(TEntity entity) => await _db.UpdateAsync(entity);

        public async Task DeleteAsync(TEntity entity) => await _db.DeleteAsync(entity);
    }
}

namespace Nop.Data.Mapping.Builders
{
    /// <summary>Describes the table of a plug-in entity for its migration.</summary>
    public abstract class NopEntityBuilder<TEntity> where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Extensions
{
    using Nop.Data.Mapping.Builders;

    public static class FluentMigratorExtensions
    {
        /// <summary>Creates the table named after the entity, with the columns its builder in the entity's assembly maps.</summary>
        public static void TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
        {
            // Only the columns the builder maps are created, and the entity's assembly must hold a
            // non-abstract builder or First throws. nopCommerce also adds a column for each entity
            // property the builder leaves out, including Id as the primary key.
            var builderType = typeof(TEntity).Assembly.GetTypes()
                .First(t => !t.IsAbstract && typeof(NopEntityBuilder<TEntity>).IsAssignableFrom(t));
            var table = (CreateTableExpressionBuilder)expressionRoot.Table(typeof(TEntity).Name);
            ((NopEntityBuilder<TEntity>)Activator.CreateInstance(builderType)).MapEntity(table);
        }
    }
}

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoMatter,
        Installation,
        Update
    }

    /// <summary>A migration whose version is its date, written as "yyyy/MM/dd HH:mm:ss".</summary>
    public class NopMigrationAttribute : MigrationAttribute
    {
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture).Ticks, description)
        {
            TargetMigrationProcess = targetMigrationProcess;
        }

        public MigrationProcessType TargetMigrationProcess { get; }
    }

    public class MigrationManager
    {
        private readonly DataSettings _dataSettings;

        public MigrationManager(DataSettings dataSettings) => _dataSettings = dataSettings;

        /// <summary>Runs the migrations of the given assembly that the database has not had yet.</summary>
        public void ApplyUpMigrations(Assembly assembly)
        {
            // This stub runs every migration found in the assembly, whatever its
            // TargetMigrationProcess. nopCommerce instead picks installation or update migrations
            // by that value.
            using var services = new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(runner => runner.AddSQLite()
                    .WithGlobalConnectionString(_dataSettings.ConnectionString)
                    .ScanIn(assembly).For.Migrations())
                .BuildServiceProvider(false);
            services.GetRequiredService<IMigrationRunner>().MigrateUp();
        }
    }
}

namespace System.Linq
{
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;

    /// <summary>The async query calls the plug-ins make, over linq2db queries and plain lists.</summary>
    public static class AsyncIQueryableExtensions
    {
        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> source) =>
            LinqToDB.Async.AsyncExtensions.ToListAsync(source);

        public static Task<T> FirstOrDefaultAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate = null) =>
            predicate is null
                ? LinqToDB.Async.AsyncExtensions.FirstOrDefaultAsync(source)
                : LinqToDB.Async.AsyncExtensions.FirstOrDefaultAsync(source, predicate);

        public static Task<bool> AnyAsync<T>(this IQueryable<T> source, Expression<Func<T, bool>> predicate = null) =>
            predicate is null
                ? LinqToDB.Async.AsyncExtensions.AnyAsync(source)
                : LinqToDB.Async.AsyncExtensions.AnyAsync(source, predicate);

        /// <summary>Awaits the selector for each element in turn.</summary>
        public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, Task<TResult>> selector, [EnumeratorCancellation] Threading.CancellationToken cancellationToken = default)
        {
            foreach (var item in source)
            {
                cancellationToken.ThrowIfCancellationRequested();
                yield return await selector(item);
            }
        }
    }
}
