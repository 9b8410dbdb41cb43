/*
 * Reads the yacht's stored properties with a parameterless GET to YachtProperties.
 */
namespace TelbeTra.WebService
{
    public class YachtProperties : BaseService
    {
        public RestServiceResponse<YachtPropertiesGetResponseModel> Get()
        {
            return base.Get<YachtPropertiesGetResponseModel>("YachtProperties");
        }
    }
}
