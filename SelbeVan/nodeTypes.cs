/*
 * Node kinds used to classify tree nodes and search types.
 */
namespace SelbeVan
{
    /// <summary>
    /// Project, Instance and Mesh have no search-box entry, so searching such a node falls back to
    /// RsRef.
    /// </summary>
    public enum nodeTypes { Project, SceneXML, Container, RsRef, Instance, Mesh, Milo, MiloRoom, IPLGroup, Particle}
}
