/*
 * Lists the kinds of token an HTML tokenizer can produce, ending with EOF.
 */
namespace HTMLConverter
{
    internal enum HtmlTokenType
    {
        OpeningTagStart,
        ClosingTagStart,
        TagEnd,
        EmptyTagEnd,
        EqualSign,
        Name,
        Atom,
        Text,
        Comment,
        EOF
    }
}
