/*
 * Opens the program's SQLite database. The first time any context is built in a process, it
 * creates the tables and seeds the lookup choices. The static flag lets only that first
 * constructor call EnsureCreated, so later contexts skip the check. Seeding runs only when
 * EnsureCreated actually made a new database, so an existing file keeps its rows and is never
 * seeded twice.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace CALRORIX
{
    /// <summary>
    /// The program's SQLite database, a file in the working directory. The first context of a run
    /// makes the schema and the lookup rows no screen fills; settings store combo positions, so
    /// those rows are added in combo order (ModeConfig 0 = CPAP, 1 = APAP).
    /// </summary>
    public class DataContext : DbContext
    {
        /// <summary>
        /// This flag is shared by every context in the process. It turns true before the schema
        /// check, so that check runs at most once per run.
        /// </summary>
        private static bool created;

        public DbSet<Patient> Patients { get; set; }
        public DbSet<Group> Groups { get; set; }
        public DbSet<Doctor> Doctor { get; set; }
        public DbSet<Physician> Physicians { get; set; }
        public DbSet<NewImportcsvs.ImportTab> ImportTable { get; set; }
        public DbSet<ImportDetails> ImportDetails { get; set; }
        public DbSet<SDCSVsRead.STR> STRDaySumTable { get; set; }
        public DbSet<SDCSVsRead.BRP> BRPTable { get; set; }
        public DbSet<SDCSVsRead.EVE> EVETable { get; set; }
        public DbSet<SDCSVsRead.PLD> PLDTable { get; set; }
        public DbSet<SettingsTable> SettingsTable { get; set; }
        public DbSet<Settings> Settings { get; set; }
        public DbSet<IdentificationTable> IdentificationTable { get; set; }
        public DbSet<Identification> Identification { get; set; }
        public DbSet<ModeConfig> ModeConfig { get; set; }
        public DbSet<MaskConfig> MaskConfig { get; set; }
        public DbSet<OffnosConfig> OffnosConfig { get; set; }
        public DbSet<YesNoConfig> YesNoConfig { get; set; }
        public DbSet<TubeDiameter> TubeDiameter { get; set; }
        public DbSet<PressUnit> PressUnitTable { get; set; }
        public DbSet<LeakUnit> LeakUnitTable { get; set; }
        public DbSet<Period> Period { get; set; }
        public DbSet<Usage> Usage { get; set; }
        public DbSet<Compliance> Compliance { get; set; }
        public DbSet<Review> Review { get; set; }
        public DbSet<Pressure> Pressure { get; set; }
        public DbSet<Leak> Leak { get; set; }

        public DataContext()
        {
            if (!created)
            {
                created = true;
                if (Database.EnsureCreated())
                {
                    AddLookupRows();
                }
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The path is relative, so each working directory gets its own database file.
            optionsBuilder.UseSqlite("Data Source=CALRORIX.db");
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The CPAP and APAP rows keep their given ids 0 and 1. Without this, EF would treat Id
            // 0 as unset and let SQLite assign its own key, so a stored mode 0 would join no row.
            modelBuilder.Entity<ModeConfig>().Property(m => m.Id).ValueGeneratedNever();
        }

        private void AddLookupRows()
        {
            ModeConfig.AddRange(new ModeConfig { Id = 0, ModeName = "CPAP" }, new ModeConfig { Id = 1, ModeName = "APAP" });
            // These tables keep generated keys. Their rows still go in array order, which is the
            // order the combos list them.
            PressUnitTable.AddRange(new[] { "cmH2O", "hPa" }.Select(n => new PressUnit { UnitName = n }));
            LeakUnitTable.AddRange(new[] { "L/min", "L/sec" }.Select(n => new LeakUnit { UnitName = n }));
            Period.AddRange(new[] { "Custom", "7 day", "1 month", "3 month", "6 month", "1 year" }.Select(n => new Period { PeriodType = n }));
            YesNoConfig.AddRange(new[] { "ON", "OFF" }.Select(n => new YesNoConfig { YesNoType = n }));
            OffnosConfig.AddRange(new[] { "OFF", "1", "2", "3" }.Select(n => new OffnosConfig { OffnosType = n }));
            MaskConfig.AddRange(new[] { "Full Face", "Nasal", "Nasal Pillows" }.Select(n => new MaskConfig { MaskType = n }));
            TubeDiameter.AddRange(new[] { "18", "19", "20" }.Select(n => new TubeDiameter { Diameter = n }));
            // A single SaveChanges writes all the seed rows together. It runs inside the
            // constructor, before the caller has used the context.
            SaveChanges();
        }
    }
}
