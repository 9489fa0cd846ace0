#pragma warning disable CS1591

namespace Junior.Datarouter.Migrations;

[global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Junior.Datarouter.Data.JuniorDbContext))]
[global::Microsoft.EntityFrameworkCore.Migrations.Migration("20261214030033_CreateSchema")]
public partial class CreateSchema : global::Microsoft.EntityFrameworkCore.Migrations.Migration
{
}
