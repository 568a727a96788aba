/*
 * Configures EF migrations for PluginDbContext so that schema changes apply only through explicit
 * migration classes, with no seed data.
 */
using Brarovo.Front.Api.EfstaFr.LocalStorage;
using System.Data.Entity.Migrations;

namespace Brarovo.Front.Api.EfstaFr.Migrations
{
    internal sealed class Configuration : DbMigrationsConfiguration<PluginDbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            // EF uses this key to match rows in the migration history table to this context.
            ContextKey = "Brarovo.Front.Api.EfstaFr.LocalStorage.PluginDbContext";
        }

        protected override void Seed(PluginDbContext context)
        {
        }
    }
}
