/*
 * Creates the two tables the storage entities map to when migrating up and drops them when
 * migrating down. Column types mirror the entity properties, with text and binary columns limited
 * to 4000.
 */
namespace Brarovo.Front.Api.EfstaFr.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class InitialCreate : DbMigration
    {
        public override void Up()
        {
            // OperationType is stored as int, so enum members persist by their numeric values;
            // renumbering the enum changes what stored rows mean.
            CreateTable(
                "dbo.CachedOperations",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Index = c.Int(nullable: false),
                        OperationType = c.Int(nullable: false),
                        OperationData = c.String(maxLength: 4000),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.PaymentTransactions",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        OrderId = c.Guid(nullable: false),
                        TransactionInfo = c.String(maxLength: 4000),
                        ReceiptByte = c.Binary(maxLength: 4000),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        /// <summary>
        /// Drops in reverse order of creation, though no foreign key links the two tables.
        /// </summary>
        public override void Down()
        {
            DropTable("dbo.PaymentTransactions");
            DropTable("dbo.CachedOperations");
        }
    }
}
