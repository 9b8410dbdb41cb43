/*
 * Uploads a picture as a multipart file field named Picture, with location and time as form
 * parameters, and deletes a picture by its Guid at Picture/{id}.
 */
using System;
using System.Collections.Generic;

namespace TelbeTra.WebService
{
    public class Picture : BaseService
    {
        public RestServiceResponse<bool> Delete(Guid id)
        {
            return base.Delete<bool>("Picture", id.ToString());
        }

        public RestServiceResponse<PictureResponseModel> Post(PictureRequestModel request, byte[] file)
        {
            var dic = new Dictionary<string, byte[]>();
            dic.Add("Picture", file);
            return base.Post<PictureResponseModel>("Picture", request, dic);
        }

    }
}
