/*
 * Registers both SIM entity types with the database mapper under fixed names, in the given scope.
 */
using PrirerenStdDatabase.Mapping;
using DrariRen.Model;

namespace DrariRen.Database
{
    public class MvnoDatabaseFactory
    {
        public static void UseMapMvnoEntities(IdbScope scope)
        {
            IdbMapper.Instance.MapEntity(typeof(SimCard), "SimCard", scope);
            IdbMapper.Instance.MapEntity(typeof(SimCardIdentification), "SimCardIdentification", scope);
        }
    }
}
