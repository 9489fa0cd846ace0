/*
 * Rolls back the initial schema by dropping fourteen tables from the app schema, one DropTable
 * call per table, in the order written when this migration is reverted.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Junior.Datarouter.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // A table cannot be dropped while a foreign key in another table still references it,
            // so any referencing table has to be dropped before the table it points at.
            migrationBuilder.DropTable(
                name: "Bookings",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Changelog",
                schema: "app");

            migrationBuilder.DropTable(
                name: "EmailTemplates",
                schema: "app");

            migrationBuilder.DropTable(
                name: "RegistrationPortalState",
                schema: "app");

            migrationBuilder.DropTable(
                name: "TeacherAccessCodes",
                schema: "app");

            // Keep this order when adding tables, because moving a drop earlier can make rollback
            // fail if a table still present references it.
            migrationBuilder.DropTable(
                name: "Candidates",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Exams",
                schema: "app");

            migrationBuilder.DropTable(
                name: "RegistrationBatches",
                schema: "app");

            migrationBuilder.DropTable(
                name: "ExamGroups",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Invigilators",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Languages",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Venues",
                schema: "app");

            migrationBuilder.DropTable(
                name: "Teachers",
                schema: "app");

            // Schools is dropped last, and the app schema itself is left in place.
            migrationBuilder.DropTable(
                name: "Schools",
                schema: "app");
        }
    }
}
