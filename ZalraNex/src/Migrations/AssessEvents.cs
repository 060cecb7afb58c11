/*
 * Creates, in Up, the PostgreSQL tables for events owned by organizations, together with their
 * form fields, ticket types, registrations, check-ins and registration answers; Down removes them
 * again. Tables are created principal first, so each foreign key points at a table that already
 * exists. Indexes are added only after every table is in place. Deleting an organization cascades
 * to its events, and each event cascades to its fields, ticket types and registrations, which
 * cascade on to their check-ins and answers.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace ZalraNex.Migrations
{
    /// <inheritdoc />
    public partial class AssessEvents : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Events come first because three later tables hold a foreign key to them. Status is
            // capped at 20 characters by its column type, so PostgreSQL rejects a longer value
            // instead of storing it. Slug and DoorToken are required text with no length cap.
            // Revision is a non-null integer with no default set here, so every insert has to
            // supply these values.
            migrationBuilder.CreateTable(
                name: "AssessEvents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    OrganizationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Title = table.Column<string>(type: "text", nullable: false),
                    Slug = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    Status = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    StartsAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    EndsAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    IsOnline = table.Column<bool>(type: "boolean", nullable: false),
                    VenueName = table.Column<string>(type: "text", nullable: true),
                    VenueAddress = table.Column<string>(type: "text", nullable: true),
                    OnlineUrl = table.Column<string>(type: "text", nullable: true),
                    Capacity = table.Column<int>(type: "integer", nullable: true),
                    WaitlistEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    RegistrationClosesAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    MaxGuestsPerRegistration = table.Column<int>(type: "integer", nullable: false),
                    RequirePhone = table.Column<bool>(type: "boolean", nullable: false),
                    ConfirmationMessage = table.Column<string>(type: "text", nullable: true),
                    ContactEmail = table.Column<string>(type: "text", nullable: true),
                    ContactPhone = table.Column<string>(type: "text", nullable: true),
                    DoorToken = table.Column<string>(type: "text", nullable: false),
                    Revision = table.Column<int>(type: "integer", nullable: false),
                    DeletedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CreatedByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // No default value is declared for Id, so each insert must provide the uuid
                    // itself.
                    table.PrimaryKey("PK_AssessEvents", x => x.Id);
                    // Cascade means that deleting a row in AssessOrganizations also deletes every
                    // event whose OrganizationId holds that row's Id.
                    table.ForeignKey(
                        name: "FK_AssessEvents_AssessOrganizations_OrganizationId",
                        column: x => x.OrganizationId,
                        principalTable: "AssessOrganizations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Form fields belong to one event through EventId. Options is a non-null text array,
            // so a field with no choices must store an empty array rather than null. Label is
            // limited to 100 characters and HelpText to 300.
            migrationBuilder.CreateTable(
                name: "AssessEventFields",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    EventId = table.Column<Guid>(type: "uuid", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    Label = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Type = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Options = table.Column<string[]>(type: "text[]", nullable: false),
                    IsRequired = table.Column<bool>(type: "boolean", nullable: false),
                    HelpText = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessEventFields", x => x.Id);
                    // Deleting an event removes its fields along with it.
                    table.ForeignKey(
                        name: "FK_AssessEventFields_AssessEvents_EventId",
                        column: x => x.EventId,
                        principalTable: "AssessEvents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Ticket types must exist before registrations, which reference them. Quantity is
            // nullable and has no check constraint, so the database itself accepts null, zero or
            // negative values here.
            migrationBuilder.CreateTable(
                name: "AssessEventTicketTypes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    EventId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: false),
                    Description = table.Column<string>(type: "character varying(300)", maxLength: 300, nullable: true),
                    Quantity = table.Column<int>(type: "integer", nullable: true),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessEventTicketTypes", x => x.Id);
                    // Ticket types are deleted together with their event.
                    table.ForeignKey(
                        name: "FK_AssessEventTicketTypes_AssessEvents_EventId",
                        column: x => x.EventId,
                        principalTable: "AssessEvents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each registration references both an event and a ticket type. Nothing at the
            // database level requires that ticket type to belong to the same event. TicketToken is
            // limited to 64 characters and defaults to an empty string. Because of the unique
            // index created at the end of Up, only one row can hold that empty default at a time,
            // so each inserted registration needs its own token.
            migrationBuilder.CreateTable(
                name: "AssessEventRegistrations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    EventId = table.Column<Guid>(type: "uuid", nullable: false),
                    TicketTypeId = table.Column<Guid>(type: "uuid", nullable: false),
                    TicketCode = table.Column<string>(type: "character varying(12)", maxLength: 12, nullable: false),
                    Name = table.Column<string>(type: "character varying(200)", maxLength: 200, nullable: false),
                    Email = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: true),
                    Phone = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: true),
                    Guests = table.Column<int>(type: "integer", nullable: false),
                    Status = table.Column<string>(type: "character varying(16)", maxLength: 16, nullable: false),
                    AdmittedCount = table.Column<int>(type: "integer", nullable: false),
                    CheckedInAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    Source = table.Column<string>(type: "character varying(10)", maxLength: 10, nullable: false),
                    WaitlistedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    PromotedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    CancelledAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    Note = table.Column<string>(type: "character varying(500)", maxLength: 500, nullable: true),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    TicketToken = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false, defaultValue: "")
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessEventRegistrations", x => x.Id);
                    // Restrict makes the database refuse to delete a ticket type while any
                    // registration still points at it. Those registrations have to be removed or
                    // moved to another type first.
                    table.ForeignKey(
                        name: "FK_AssessEventRegistrations_AssessEventTicketTypes_TicketTypeId",
                        column: x => x.TicketTypeId,
                        principalTable: "AssessEventTicketTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Deleting an event cascades straight to its registrations, and from them on
                    // to their check-ins and answers.
                    table.ForeignKey(
                        name: "FK_AssessEventRegistrations_AssessEvents_EventId",
                        column: x => x.EventId,
                        principalTable: "AssessEvents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Check-ins hang off a registration. EventId is stored here too, but it has only an
            // index and no foreign key. When an event is deleted, its check-ins disappear through
            // the registration cascade rather than through a direct link.
            migrationBuilder.CreateTable(
                name: "AssessEventCheckIns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    EventId = table.Column<Guid>(type: "uuid", nullable: false),
                    RegistrationId = table.Column<Guid>(type: "uuid", nullable: false),
                    Kind = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    Count = table.Column<int>(type: "integer", nullable: false),
                    Via = table.Column<string>(type: "text", nullable: false),
                    ByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    ByName = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessEventCheckIns", x => x.Id);
                    // Deleting a registration deletes every check-in recorded for it.
                    table.ForeignKey(
                        name: "FK_AssessEventCheckIns_AssessEventRegistrations_RegistrationId",
                        column: x => x.RegistrationId,
                        principalTable: "AssessEventRegistrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Answers store Label as free text beside SortOrder rather than referencing
            // AssessEventFields. No foreign key ties an answer to a field, so removing a field
            // leaves existing answers in place.
            migrationBuilder.CreateTable(
                name: "AssessEventRegistrationAnswers",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    RegistrationId = table.Column<Guid>(type: "uuid", nullable: false),
                    SortOrder = table.Column<int>(type: "integer", nullable: false),
                    Label = table.Column<string>(type: "text", nullable: false),
                    Value = table.Column<string>(type: "text", nullable: false),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AssessEventRegistrationAnswers", x => x.Id);
                    // The constraint name ends in a tilde because the full name would exceed
                    // PostgreSQL's 63-character identifier limit. Anything that refers to this
                    // constraint by name must use the shortened form.
                    table.ForeignKey(
                        name: "FK_AssessEventRegistrationAnswers_AssessEventRegistrations_Reg~",
                        column: x => x.RegistrationId,
                        principalTable: "AssessEventRegistrations",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Lets check-ins be filtered by event directly, without joining through registrations.
            migrationBuilder.CreateIndex(
                name: "IX_AssessEventCheckIns_EventId",
                table: "AssessEventCheckIns",
                column: "EventId");

            // Serves lookups of one registration's check-ins and the cascade delete from
            // registrations.
            migrationBuilder.CreateIndex(
                name: "IX_AssessEventCheckIns_RegistrationId",
                table: "AssessEventCheckIns",
                column: "RegistrationId");

            // Non-unique, so two fields of the same event may share a SortOrder value. The index
            // speeds ordered reads per event but does not break ties between equal values.
            migrationBuilder.CreateIndex(
                name: "IX_AssessEventFields_EventId_SortOrder",
                table: "AssessEventFields",
                columns: new[] { "EventId", "SortOrder" });

            // Serves fetching a registration's answers and the cascade delete from registrations.
            migrationBuilder.CreateIndex(
                name: "IX_AssessEventRegistrationAnswers_RegistrationId",
                table: "AssessEventRegistrationAnswers",
                column: "RegistrationId");

            // Composite index for filtering one event's registrations by Status. EventId is the
            // leading column, so the index also serves queries on EventId alone.
            migrationBuilder.CreateIndex(
                name: "IX_AssessEventRegistrations_EventId_Status",
                table: "AssessEventRegistrations",
                columns: new[] { "EventId", "Status" });

            // Unique over the pair, so a ticket code must be distinct within one event but may
            // repeat across events. The same code in two different events is accepted; a second
            // copy in the same event is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_AssessEventRegistrations_EventId_TicketCode",
                table: "AssessEventRegistrations",
                columns: new[] { "EventId", "TicketCode" },
                unique: true);

            // Backs the Restrict foreign key, so the check for remaining registrations when a
            // ticket type is deleted can use an index.
            migrationBuilder.CreateIndex(
                name: "IX_AssessEventRegistrations_TicketTypeId",
                table: "AssessEventRegistrations",
                column: "TicketTypeId");

            // Non-unique, like the fields index: ticket types of one event may share a SortOrder.
            migrationBuilder.CreateIndex(
                name: "IX_AssessEventTicketTypes_EventId_SortOrder",
                table: "AssessEventTicketTypes",
                columns: new[] { "EventId", "SortOrder" });

            // Not unique, so the database accepts two events in one organization with the same
            // Slug. The index only speeds lookups by organization and slug together.
            migrationBuilder.CreateIndex(
                name: "IX_AssessEvents_OrganizationId_Slug",
                table: "AssessEvents",
                columns: new[] { "OrganizationId", "Slug" });

            // Unique across the whole table rather than per event, so no two registrations
            // anywhere can share a TicketToken. This includes the empty-string default.
            migrationBuilder.CreateIndex(
                        name: "IX_AssessEventRegistrations_TicketToken",
                        table: "AssessEventRegistrations",
                        column: "TicketToken",
                        unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each child table is dropped before the table it references: check-ins and answers
            // before registrations, and registrations before ticket types and events. Reversing
            // this order would fail on the foreign keys. Indexes are dropped together with their
            // tables.
            migrationBuilder.DropTable(
                name: "AssessEventCheckIns");

            // Fields reference only events, so their place in this sequence just has to come
            // before AssessEvents.
            migrationBuilder.DropTable(
                name: "AssessEventFields");

            migrationBuilder.DropTable(
                name: "AssessEventRegistrationAnswers");

            // Registrations are dropped only after check-ins and answers are gone, and before
            // ticket types, which their Restrict key references.
            migrationBuilder.DropTable(
                name: "AssessEventRegistrations");

            migrationBuilder.DropTable(
                name: "AssessEventTicketTypes");

            // Events go last, once every table holding a foreign key to them has been removed.
            migrationBuilder.DropTable(
                name: "AssessEvents");
        }
    }
}
