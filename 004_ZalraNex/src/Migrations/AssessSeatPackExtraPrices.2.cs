using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using ZalraNex.Database;

#nullable disable

namespace ZalraNex.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261020125634_AssessSeatPackExtraPrices")]
public partial class AssessSeatPackExtraPrices : Migration
{
    /// <summary>
    /// Moves seat-pack pricing off plans into seat_pack_prices and seeds one current row per
    /// currency for the plan with slug 'assess'. CREATE TABLE has no IF NOT EXISTS, so this fails
    /// if seat_pack_prices already exists. The column drops use IF EXISTS and pass when the columns
    /// are already gone.
    /// </summary>
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The partial unique index allows at most one row with is_current = TRUE per plan and
        // currency. To add a new price, clear is_current on the old row first. Each seed SELECT
        // yields one row per plan with slug 'assess'. With no such plan, nothing is inserted. With
        // two, the fixed ids collide on the primary key.
        migrationBuilder.Sql("""
            UPDATE plans SET seat_pack_size = 0, seat_pack_price_euros = 0 WHERE slug = 'assess';

            ALTER TABLE plans
                DROP COLUMN IF EXISTS seat_pack_size,
                DROP COLUMN IF EXISTS seat_pack_price_euros;

            CREATE TABLE seat_pack_prices (
                id           UUID          NOT NULL,
                plan_id      UUID          NOT NULL REFERENCES plans(id),
                currency     VARCHAR(10)   NOT NULL,
                pack_size    INTEGER       NOT NULL,
                price_amount NUMERIC(10,2) NOT NULL,
                is_current   BOOLEAN       NOT NULL DEFAULT TRUE,
                note         VARCHAR(255)  NULL,
                created_by   VARCHAR(255)  NULL,
                created_at   TIMESTAMPTZ   NOT NULL,
                CONSTRAINT pk_seat_pack_prices PRIMARY KEY (id)
            );

            CREATE UNIQUE INDEX ix_seat_pack_prices_current
                ON seat_pack_prices (plan_id, currency) WHERE is_current = TRUE;

            INSERT INTO seat_pack_prices (id, plan_id, currency, pack_size, price_amount, is_current, note, created_by, created_at)
            SELECT '00000000-0000-0000-ac5e-5e4700000002', id, 'EUR', 5, 300,   TRUE, 'Assess seat-pack price at platform launch', NULL, '2026-01-01 00:00:00+00' FROM plans WHERE slug = 'assess'
            UNION ALL SELECT '00000000-0000-0000-ac5e-5e4700000003', id, 'USD', 5, 346,   TRUE, 'Assess seat-pack price at platform launch', NULL, '2026-01-01 00:00:00+00' FROM plans WHERE slug = 'assess'
            UNION ALL SELECT '00000000-0000-0000-ac5e-5e4700000004', id, 'GBP', 5, 258,   TRUE, 'Assess seat-pack price at platform launch', NULL, '2026-01-01 00:00:00+00' FROM plans WHERE slug = 'assess'
            UNION ALL SELECT '00000000-0000-0000-ac5e-5e4700000005', id, 'NZD', 5, 619,   TRUE, 'Assess seat-pack price at platform launch', NULL, '2026-01-01 00:00:00+00' FROM plans WHERE slug = 'assess'
            UNION ALL SELECT '00000000-0000-0000-ac5e-5e4700000006', id, 'CAD', 5, 478,   TRUE, 'Assess seat-pack price at platform launch', NULL, '2026-01-01 00:00:00+00' FROM plans WHERE slug = 'assess'
            UNION ALL SELECT '00000000-0000-0000-ac5e-5e4700000007', id, 'AUD', 5, 514,   TRUE, 'Assess seat-pack price at platform launch', NULL, '2026-01-01 00:00:00+00' FROM plans WHERE slug = 'assess';
        """);
    }
}
