/*
 * Runs an Entity Framework Core migrations bundle for the named context, using the same loaded
 * assembly as both the migrations assembly and the startup assembly.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore.Migrations.Design;

public class Program
{
    private static int Main(string[] args)
    {
        var startupTargetName = new AssemblyName("Junior.Datarouter");

        // The bundle's return value becomes the process exit code, and the command-line arguments
        // are passed to it unchanged.
        return MigrationsBundle.Execute(
            "Junior.Datarouter.Data.JuniorDbContext",
            Assembly.Load(startupTargetName),
            Assembly.Load(startupTargetName),
            args);
    }
}
