/*
 * Defines the EF Core context and the single table that tracks rule notifications. Each row is
 * keyed by product id, product version, policy type and rule UUID. The context uses either an
 * in-memory store or a SQLite file, chosen by a flag when EF configures it.
 */
using Microsoft.EntityFrameworkCore;

namespace CertifiedVersionEngine.Store
{
    public class CveDataStoreContext : DbContext
    {
        /// <summary>
        /// Timestamps are stored as strings in this invariant 24-hour format. The repository both
        /// writes and parses them with it, so changing it breaks reading existing rows.
        /// </summary>
        public static string DateTimeFormat { get; } = "yyyy-MM-dd HH:mm:ss";

        public DbSet<RuleNotificationEntity> RuleNotifications { get; set; }

        public bool UseInMemoryDatabase { get; set; }

        #region "Constructors"
        public CveDataStoreContext() { }
        #endregion //"Constructors"

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Composite key: one row per product, version, policy type and rule, which lets
            // lookups on these four fields return at most one row.
            modelBuilder.Entity<RuleNotificationEntity>().HasKey(rule => new
            {
                rule.ProductId,
                rule.ProductVersion,
                rule.PolicyType,
                rule.RuleUuid
            });
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Set UseInMemoryDatabase before the context is first used, because EF calls
            // OnConfiguring only when the context is first configured.
            if (UseInMemoryDatabase)
            {
                optionsBuilder.UseInMemoryDatabase("CVEngStore");
            }
            else
            {
                optionsBuilder.UseSqlite("Data Source="+AppDataDirectory.DatabasePath+";");
            }
        }
    }

    /// <summary>
    /// Keeps the count and the last-notified and muted times for one rule, plus the mutex id of the
    /// engine instance that last reset the count.
    /// </summary>
    public class RuleNotificationEntity
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string ProductId { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        public string ProductVersion { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        public PolicyType PolicyType { get; set; }

        [System.ComponentModel.DataAnnotations.Key]
        public string RuleUuid { get; set; }

        public string EngineMutexId { get; set; }

        public int NotificationCount { get; set; }

        public string LastNotificationTimestamp { get; set; }

        public string MutedTimestamp { get; set; }        
    }
}
