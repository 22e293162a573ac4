namespace PELDEBEX.ServerCluster.Common
{
    /// <summary>
    /// Types of the CRM's entities
    /// </summary>
    public enum EntityType
    {
        Person,
        Company,
        Contact,
        CompanyDept
    }
}
