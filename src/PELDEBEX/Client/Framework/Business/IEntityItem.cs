using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Client.Framework.Business
{
    /// <summary>
    /// An entity of the CRM: a person, a company, a contact or a department
    /// </summary>
    public interface IEntityItem
    {
        EntityType EntityType { get; }
        string Name { get; }
        string PhoneNumber { get; }
    }
}
