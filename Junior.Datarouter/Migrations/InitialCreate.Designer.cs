#pragma warning disable CS1591

namespace Junior.Datarouter.Migrations;

[global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Junior.Datarouter.Data.JuniorDbContext))]
[global::Microsoft.EntityFrameworkCore.Migrations.Migration("20260604190041_InitialCreate")]
public partial class InitialCreate : global::Microsoft.EntityFrameworkCore.Migrations.Migration
{
}
