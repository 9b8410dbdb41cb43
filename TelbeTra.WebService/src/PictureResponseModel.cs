/*
 * Upload result carrying the Guid that Picture.Delete takes to remove it.
 */
using System;

namespace TelbeTra.WebService
{
    public class PictureResponseModel
    {
        public Guid PictureId { get; set; }
    }
}
