/*
 * One part of a multipart message: a MIME header plus content handled as streams, as bytes or as a
 * typed object.
 */
namespace Welrano.Jms.Ext
{
    using System.IO;

    public interface Part
    {
        Header getHeader();
        Stream getInputStream();
        Stream getOutputStream();
        byte[] getContentBytes();
        object getContent();
        void setContent(object obj, string type);
        void setContent(byte[] content);
    }
}
