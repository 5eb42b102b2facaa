/*
 * Fills one page marker: Process gets the parsed request and its result goes into the page as
 * text.
 */
namespace jp.co.belnoria.ws.view.tag
{
    public interface ITagHelper
    {
        object Process(object obj);
    }
}
