using Microsoft.AspNetCore.Authorization;

namespace Dalrazo.ComunesApi.Modelos
{
    /// <summary>Dalrazo.Api: Requisito de autorización: alguno de los permisos, emitidos por el emisor</summary>
    /// <param name="Permisos">La lista separada por comas de los permisos que permiten el acceso</param>
    /// <param name="Emisor">El emisor de los tokens que conceden los permisos</param>
    public record PermisoDeAutorizacion(string Permisos, string Emisor) : IAuthorizationRequirement;
}
