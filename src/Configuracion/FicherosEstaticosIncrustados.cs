/*
 * Serves static files that are embedded as manifest resources in library assemblies through the
 * host's web root. The assemblies come either from a type argument or from scanning every loaded
 * assembly for concrete classes that implement an interface. Each assembly's resource names become
 * (assembly, root path) pairs, and each pair becomes an embedded file provider merged behind the
 * existing web root provider. UseLibsStaticFiles installs these providers before adding the static
 * file middleware.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;

namespace Dalrazo.ComunesApi.Configuracion {
public static class FicherosEstaticosIncrustados{ 

#region Métodos de exteción de WebHostEnvironment
public static void UseLibraryStaticFiles<T>(this IWebHostEnvironment p_entorno, bool p_incluyeAreas = false)
{
var v_ensamblado = typeof(T).Assembly;
IEnumerable<(Assembly ensamblado, string rootSubPath)> v_rutas;

if (!p_incluyeAreas)
{
// Without areas, only the assembly's top "wwwroot" folder is mapped.
v_rutas = new List<(Assembly ensamblado, string rootSubPath)>{
  (v_ensamblado, "wwwroot")
};
}
else
{
v_rutas = GetFilePathsFromAssembly(v_ensamblado);
}

RegisterAssembliesStaticFilesFilePaths(p_entorno, v_rutas);
}

/// <summary>
/// Keeps concrete classes whose own interface list contains T; Distinct drops a type that arrives
/// more than once.
/// </summary>
public static IEnumerable<Type> GetAllTypesImplementingInterfaceT<T>(this IEnumerable<Type> p_tipos)
{
var v_tipoDestino = typeof(T);
return p_tipos.Where(
p_tipo => v_tipoDestino.IsAssignableFrom(p_tipo) 
&& p_tipo.GetInterfaces().Contains(v_tipoDestino) 
&& !p_tipo.IsAbstract 
&& p_tipo.IsClass
).Distinct();
}

public static void UsaFicherosEstaticosIncrustados<T>(this IWebHostEnvironment p_entorno, bool p_cargaEnsamblados = true)
{
if (p_cargaEnsamblados)
{
AssembliesTools.LoadAllAssemblies();
}
// GetTypes throws ReflectionTypeLoadException when some types cannot load; the types it did load
// are taken from the exception, so one such assembly does not end the scan.
var v_tiposDeImplementacionDeBase = GetAllTypesImplementingInterfaceT<T>(AppDomain.CurrentDomain.GetAssemblies().SelectMany(s =>
{
try
{
return s.GetTypes();
}
catch (ReflectionTypeLoadException v_ex)
{
return v_ex.Types;
}
}));
UsaFicherosEstaticosIncrustados(p_entorno, v_tiposDeImplementacionDeBase.ToArray());
}

public static void UsaFicherosEstaticosIncrustados(this IWebHostEnvironment env ,params Type[] assemblyTypes) 
{
var v_ensamblados = assemblyTypes.Select(t => t.Assembly).Distinct();
var v_rutas = v_ensamblados.SelectMany(a => a.GetFilePathsFromAssembly()).Distinct();
env.RegisterAssembliesStaticFilesFilePaths(v_rutas.Select(a => (a.Ensamblado, a.RootSubPath)));
}

private static void RegisterAssembliesStaticFilesFilePaths(this IWebHostEnvironment env, IEnumerable<(Assembly Assembly ,string RootSubPath)> filePaths) {
foreach (var v_info in filePaths) Debug.WriteLine("Included static files => " + v_info.Item1.GetName().FullName + " " + v_info.Item2);
var v_proveedoresDeFicheros = new  List<IFileProvider>();
// The existing provider goes first because CompositeFileProvider answers with the first provider
// that has the file, so physical web root files win over embedded files with the same path.
v_proveedoresDeFicheros.Add(env.WebRootFileProvider);
v_proveedoresDeFicheros.AddRange(filePaths.Select(t => new ManifestEmbeddedFileProvider(t.Assembly, t.RootSubPath)));
env.WebRootFileProvider = new CompositeFileProvider(v_proveedoresDeFicheros);
}

private static IEnumerable<(Assembly Ensamblado, string RootSubPath)> GetFilePathsFromAssembly(this Assembly a) {
var v_recursos = a.GetManifestResourceNames().Where(rnn => rnn.Contains(".wwwroot."));
// Example: "Lib.Areas.Admin.wwwroot.css.site.css" is cut after its last ".wwwroot." to
// "Lib.Areas.Admin.wwwroot.", and the part from ".Areas." becomes "/Areas/Admin/wwwroot/"; a name
// without ".Areas." gets an empty sub path.
var v_raices = v_recursos.Select(rn => (rn, hasArea: rn.Contains(".Areas."))).Select(c => (c, root: c.rn.Substring(0, c.rn.LastIndexOf(".wwwroot." ) + ".wwwroot.".Length))).Select(d => (d, root: d.root.Substring(0 , d.c.hasArea ? d.root.IndexOf(".Areas.") : d.root.Length ))).Select(e => (e, rootSubPath: !e.d.c.hasArea ? "" : e.d.root.Substring(e.d.root.IndexOf(".Areas.")).Replace('.', '/')));
// The outer slashes are trimmed, giving "Areas/Admin/wwwroot"; non-area resources map to
// "wwwroot", and Distinct leaves one pair per root.
var v_resultado = v_raices.Select(b => (Ensamblado: a, RootSubPath: b.e.d.c.hasArea ? b.rootSubPath.Substring(1, b.rootSubPath.Length - 2) : "wwwroot")).Distinct();
return v_resultado;
}
#endregion

#region extensiones de IApplicationBuilder
/// <summary>Dalrazo.Api: Establce la carga de los ficheros estáticos que residen en los ensamblados y que implementen la interfaz de localización por defecto</summary>
/// <param name="app" type="Microsoft.AspNetCore.Builder.IApplicationBuilder">
/// Dalrazo.Api:
/// El constructor de aplicación del API
/// </param>
public static void UseLibsStaticFiles(this IApplicationBuilder app)
=> app.UseLibsStaticFiles<IStaticFileLib>();
/// <summary>Dalrazo.Api: Establce la carga de los ficheros estáticos desde la librería (ensamblado del tipo de la librería)</summary>
/// <param name="app" type="Microsoft.AspNetCore.Builder.IApplicationBuilder">
/// Dalrazo.Api:
/// El constructor de aplicación del API
/// </param>
public static void UseLibsStaticFiles<T>(this IApplicationBuilder app)
{
var v_webHostEnvironment = app.ApplicationServices.GetRequiredService<IWebHostEnvironment>();
v_webHostEnvironment.UsaFicherosEstaticosIncrustados<T>();
// Added after the web root provider is replaced, so the middleware, which defaults to
// WebRootFileProvider, sees the embedded files.
app.UseStaticFiles();
}
#endregion
}
}
