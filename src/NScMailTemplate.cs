/*
 * Plain data holder for a mail template: a numeric ID, a file name and two descriptions.
 */
namespace ValleRio
{
    public class NScMailTemplate
    {
        public NScMailTemplate() {}
        public long ID { set; get; }
        public string Filename { set; get; }
        public string Description { set; get; }
        public string BaseDescription { set; get; }
    }
}
