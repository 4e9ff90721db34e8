/*
 * Yields a document's nodes lazily: first the document itself, then each node that successive
 * navigator `Descendant` calls return, stopping at the first null. The navigator is created once
 * and kept for the whole enumeration, and each call starts from the node yielded before it.
 */
using System.Collections;
using System.Collections.Generic;

namespace Gartalia.BinaryDOM
{
    public class BinDocumentEnumerator : IEnumerable<BinNode>
    {
        readonly BinDocument doc;
        
        public BinDocumentEnumerator(BinDocument _doc)
        {
            doc = _doc;
        }

        public IEnumerator<BinNode> GetEnumerator()
        {
            BinPathNavigator nav = doc.CreateNavigator();

            yield return doc;
            BinNode node = nav.Descendant(doc);
            while (node is not null)
            {
                yield return node;
                node = nav.Descendant(node);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }  
}
