// Stand-in for the Spy API "tareas" service (it can't be had): a small web app that keeps the tasks
// in memory. POST tareas/ creates a task from the JSON body and answers it with its new Cod;
// GET tareas/{cod} answers it; PUT tareas/{cod}/ replaces its fields; DELETE tareas/{cod}/ removes it;
// an unknown cod gets 404. The JSON is read without regard to case.
using System.Collections.Concurrent;
using System.Text.Json;

namespace Dalrazo.ServidorDeTareas
{
    public static class Program
    {
        public static void Main(string[] args) => Crea(args).Run();

        /// <summary>Builds the app, with its routes, from the command line (e.g. --urls).</summary>
        public static WebApplication Crea(string[] args)
        {
            WebApplication app = WebApplication.CreateBuilder(args).Build();
            ConcurrentDictionary<long, Tarea> tareas = new();
            long ultimoCod = 0;

            app.MapPost("/tareas/", (Tarea tarea) =>
            {
                tarea.Cod = Interlocked.Increment(ref ultimoCod);
                tareas[tarea.Cod] = tarea;
                return Results.Ok(tarea);
            });
            app.MapGet("/tareas/{cod:long}", (long cod) => tareas.TryGetValue(cod, out Tarea tarea) ? Results.Ok(tarea) : Results.NotFound());
            app.MapPut("/tareas/{cod:long}/", (long cod, Tarea tarea) =>
            {
                if (!tareas.ContainsKey(cod)) return Results.NotFound();
                tarea.Cod = cod;
                tareas[cod] = tarea;
                return Results.Ok(tarea);
            });
            app.MapDelete("/tareas/{cod:long}/", (long cod) => tareas.TryRemove(cod, out Tarea tarea) ? Results.Ok(tarea) : Results.NotFound());
            return app;
        }
    }

    /// <summary>A task as the service keeps it; data, state, result and error are kept as they came.</summary>
    public class Tarea
    {
        public long Cod { get; set; }
        public string Descripcion { get; set; }
        public JsonElement? Datos { get; set; }
        public JsonElement? Estado { get; set; }
        public DateTime? Fecha_inicio { get; set; }
        public DateTime? Fecha_fin { get; set; }
        public JsonElement? Resultado { get; set; }
        public JsonElement? Error { get; set; }
    }
}
