using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Collections.Concurrent;

namespace Dalrazo.ComunesApi.Configuracion {
/// <summary>Dalrazo.Api: Herramientas de manipulación de ensamblados</summary>
 internal static class AssembliesTools{ 

#region Métodos públicos
/// <summary>Dalrazo.Api: Carga <strong>TODOS</strong> los ensamblados que pueda ir encontrando una y otra vez referenciados a partir de los que ya se han cargado en el AppDomain, no incluye los propios del framework, sino sólo aquellos que empiezan por Dalrazo</summary>
public static void LoadAllAssemblies(bool includeFramework = false)
{
// Full names already seen; a name found here is neither loaded nor scanned again.
var v_cargados = new ConcurrentDictionary<string, bool>();
Debug.WriteLine(">> Ensamblados ya cargados:");
foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => (includeFramework || a.FullName.StartsWith("Dalrazo.")) && !v_cargados.ContainsKey(a.FullName)))
{
v_cargados.TryAdd(assembly.FullName, true);
Debug.WriteLine(">>>> " + assembly.FullName);
}

// Count taken before the scan, so the report shows only the assemblies added by the recursive
// load.
var cntIni = v_cargados.Keys.Count();
var sw = Stopwatch.StartNew();
// Only Dalrazo assemblies are scanned, even with includeFramework; that flag only widens which
// references qualify for loading.
foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.FullName.StartsWith("Dalrazo.")))
{
LoadReferencedAssemblies(assembly);
}

Debug.WriteLine($"\n>> Ensamblados cargados tras escaneo ({v_cargados.Keys.Count - cntIni} ensamblados en {sw.ElapsedMilliseconds} milisegundos):");

foreach (var k in v_cargados.Keys.OrderBy(k => k))
{
Debug.WriteLine(">>>> " + k);
}

bool ValidaEnsamblado(string assemblyName) => (includeFramework || assemblyName.StartsWith("Dalrazo.")) && !v_cargados.ContainsKey(assemblyName); 

// Carga todos los ensamblados sobre los que está referenciado un ensamblado
void LoadReferencedAssemblies(Assembly assembly)
{
foreach (var assemblyName in assembly.GetReferencedAssemblies().Where(a => ValidaEnsamblado(a.FullName)))
{
// Assembly.Load throws if a reference cannot be resolved, and nothing here catches it.
LoadReferencedAssemblies(Assembly.Load(assemblyName));
v_cargados.TryAdd(assemblyName.FullName, true);
Debug.WriteLine($"\n>> REFERENCED ASSEMBLY => {assemblyName.FullName}");
}
}
}
#endregion
}
}
