/*
 * Computes a shortest edit script between two token lists by a best-first search over the Myers
 * edit graph. A position (x, y) means x tokens of the X list and y of the Y list are consumed. A
 * diagonal step ("snake") is allowed only where the next tokens are equal and adds no cost;
 * horizontal and vertical steps each add one to depth. Graph precomputes every equal pair into
 * per-column Snake lists, expands nodes from a priority queue ordered by depth, and records
 * visited positions in per-column Node lists. Following parent links from the end node yields the
 * script, and the matched tokens are marked with SetBit.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace iTextSimilarity
{
    /// <summary>
    /// One search position; parent links form the path back to the origin, whose parent is null.
    /// </summary>
    sealed class Node
    {
        public static int Origin = 0;
        public static int ByX = 1;
        public static int ByY = 2;
        public static int BySnake = 3;
        public int x;
        public int y;
        /// <summary>
        /// Number of insert or delete steps on the path so far; a snake step leaves it unchanged.
        /// </summary>
        public int depth;
        /// <summary>
        /// Total steps of any kind on the path; used as the tie-breaker in the priority queue.
        /// </summary>
        public int len;
        public int comePath;
        public Node parent;

        /// <summary>
        /// Indexed by comePath, whose values 0 to 3 match the constants above.
        /// </summary>
        public static readonly string[] strPath = new string[] { "Origin", "X", "Y", "Snake" };

        /// <summary>
        /// The visited nodes of one x column, kept sorted by y so lookups can stop early.
        /// </summary>
        public sealed class List
        {
            private List<Node> m_nodes;

            public List()
            {
                m_nodes = new List<Node>();
            }

            public Node At(int y)
            {
                for (int i = 0; i < this.m_nodes.Count; i++)
                {
                    Node node = m_nodes[i];
                    if (node.y == y) return node;
                    else if (node.y > y) break;
                }
                return null;
            }

            public bool Exists(int y)
            {
                for (int i = 0; i < this.m_nodes.Count; i++)
                {
                    Node node = m_nodes[i];
                    if (node.y == y) return true;
                    else if (node.y > y) break;
                }
                return false;
            }

            /// <summary>
            /// Scans from the end to find the insertion point that keeps ascending y; a node with
            /// an equal y goes after the existing one.
            /// </summary>
            public void Add(Node node)
            {
                int nAdd = this.m_nodes.Count;
                for (int i = this.m_nodes.Count - 1; i >= 0; i--)
                {
                    if (node.y < this.m_nodes[i].y) nAdd = i;
                    else if (node.y == this.m_nodes[i].y) break;
                    else break;
                }

                if (nAdd == this.m_nodes.Count)
                    m_nodes.Add(node);
                else
                    m_nodes.Insert(nAdd, node);
            }
        }

        /// <summary>
        /// A sorted list: Top is the node with the lowest depth, and among equal depths the one
        /// with the greatest len.
        /// </summary>
        public sealed class PriorityQueue
        {
            private List<Node> m_nodes;

            public PriorityQueue()
            {
                m_nodes = new List<Node>();
            }

            public int Count { get { return m_nodes.Count; } }

            public Node Top
            {
                get
                {
                    if (m_nodes.Count == 0) return null;
                    else return m_nodes[0];
                }
            }

            public void Clear()
            {
                this.m_nodes.Clear();
            }

            /// <summary>
            /// Example: with queued (depth,len) of (0,2), (1,3) and (1,1), adding (1,2) inserts it
            /// before (1,1); equal len goes after existing entries.
            /// </summary>
            public void Add(Node node)
            {
                int nAdd = this.m_nodes.Count;
                for (int i = this.m_nodes.Count - 1; i >= 0; i--)
                {
                    var n1 = this.m_nodes[i];
                    if (node.depth < n1.depth) nAdd = i;
                    else if (node.depth == n1.depth)
                    {
                        if (n1.len < node.len) nAdd = i;
                        else break;
                    }
                    else break;
                }

                if (nAdd == this.m_nodes.Count)
                {
                    m_nodes.Add(node);
                }
                else
                {
                    m_nodes.Insert(nAdd, node);
                }
            }

            public void RemoveTop()
            {
                if (this.m_nodes.Count != 0)
                {
                    this.m_nodes.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// Marks a matching pair: listX[x] equals listY[y], which allows a diagonal step from (x, y) to
    /// (x+1, y+1).
    /// </summary>
    sealed class Snake
    {
        public int x;
        public int y;

        public sealed class List
        {
            private List<Snake> m_snakes;

            public List()
            {
                m_snakes = new List<Snake>();
            }

            public void Add(Snake snake)
            {
                m_snakes.Add(snake);
            }

            public bool Exists(int y)
            {
                foreach (Snake item in this.m_snakes)
                {
                    if (item.y == y) return true;
                }
                return false;
            }
        }
    }

    static class Myers
    {
        /// <summary>
        /// X and Y carry a shared sentinel token at index 0, so search position i refers to X[i] as
        /// the last consumed token.
        /// </summary>
        public sealed class Graph
        {
            private List<Token> X;
            private List<Token> Y;
            private int m_xEnd;
            private int m_yEnd;
            private List<Node.List> m_nodeArr;
            private List<Snake.List> m_snakeArr;
            private EvaluationOptions m_opts;

            /// <summary>
            /// The first argument becomes the Y (deleted) side and the second the X (added) side.
            /// The constructor clears isAdded and isDeleted on every input token.
            /// </summary>
            public Graph(List<Token> listY, List<Token> listX, EvaluationOptions opts)
            {
                m_opts = opts;
                this.m_yEnd = listY.Count;
                this.m_xEnd = listX.Count;
                var start = new Token();

                this.Y = new List<Token>();
                Y.Add(start);
                foreach (var item in listY)
                {
                    item.isAdded = false;
                    item.isDeleted = false;
                    Y.Add(item);
                }

                this.X = new List<Token>();
                X.Add(start);
                foreach (var item in listX)
                {
                    item.isAdded = false;
                    item.isDeleted = false;
                    X.Add(item);
                }

                this.m_nodeArr = new List<Node.List>();
                this.m_snakeArr = new List<Snake.List>();
                // One node list and one snake list per column x from 0 to listX.Count inclusive,
                // matching the search's x range.
                for (int i = 0; i < X.Count; i++)
                {
                    m_nodeArr.Add(new Node.List());
                    m_snakeArr.Add(new Snake.List());
                }

                // Compares every pair with Token.Equals, so setup costs listX.Count × listY.Count
                // comparisons.
                for (int x = 0; x < listX.Count; x++)
                {
                    for (int y = 0; y < listY.Count; y++)
                    {
                        if (listX[x].Equals(listY[y]))
                        {
                            Snake snake = new Snake();
                            snake.x = x;
                            snake.y = y;
                            m_snakeArr[x].Add(snake);
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the script from (0,0) to (xEnd,yEnd), or null if the search ends without
            /// reaching that corner. Each call adds to the visited lists, so a Graph is used once.
            /// </summary>
            public List<Token> GetSES()
            {
                List<Token> ses = new List<Token>();
                Stack<Node> nodes = new Stack<Node>();

                Node.PriorityQueue queue = new Node.PriorityQueue();
                Node it = new Node();
                queue.Add(it);

                while (queue.Count != 0)
                {
                    it = queue.Top;
                    queue.RemoveTop();
                    // Positions can be queued more than once; the first copy removed from the
                    // queue has the lowest cost and wins, and later copies are skipped.
                    if (m_nodeArr[it.x].Exists(it.y))
                    {
                        continue;
                    }

                    m_nodeArr[it.x].Add(it);
                    if (it.x == m_xEnd && it.y == m_yEnd)
                    {
                        // Pushes the nodes from the end back to the origin, leaving out the
                        // origin, so popping replays the path forward.
                        for (Node n = it; n.parent != null; n = n.parent)
                        {
                            nodes.Push(n);
                        }
                        break;
                    }

                    // When a match exists, only the diagonal is queued and no insert or delete is
                    // tried from this node.
                    if (m_snakeArr[it.x].Exists(it.y))
                    {
                        Node newNode = new Node();
                        newNode.parent = it;
                        newNode.comePath = Node.BySnake;
                        newNode.x = it.x + 1;
                        newNode.y = it.y + 1;
                        newNode.depth = it.depth;
                        newNode.len = it.len + 1;
                        queue.Add(newNode);
                    }
                    else
                    {
                        // A vertical step consumes Y[y+1], a token present only in the Y list, so
                        // it is a deletion.
                        if (it.y < m_yEnd)
                        {
                            Node newNode = new Node();
                            newNode.parent = it;
                            newNode.comePath = Node.ByY;
                            newNode.x = it.x;
                            newNode.y = it.y + 1;
                            newNode.depth = it.depth + 1;
                            newNode.len = it.len + 1;
                            queue.Add(newNode);
                        }
                        if (it.x < m_xEnd)
                        {
                            Node newNode = new Node();
                            newNode.parent = it;
                            newNode.comePath = Node.ByX;
                            newNode.x = it.x + 1;
                            newNode.y = it.y;
                            newNode.depth = it.depth + 1;
                            newNode.len = it.len + 1;
                            queue.Add(newNode);
                        }
                    }
                }

                // With two empty lists the origin is already the end, so an empty script is
                // returned instead of null.
                if (nodes.Count == 0 && (it.x != m_xEnd || it.y != m_yEnd)) return null;

                while (nodes.Count > 0)
                {
                    it = nodes.Pop();
                    if (it.comePath == Node.ByY)
                    {
                        // Deleted tokens are copied so the isDeleted flag does not change the
                        // source sentence's own token.
                        Token ins = Y[it.y].Duplicate();
                        ins.isDeleted = true;
                        ses.Add(ins);
                    }
                    else if (it.comePath == Node.ByX)
                    {
                        Token ins = X[it.x];
                        ins.isAdded = true;
                        ses.Add(ins);
                    }
                    else if (it.comePath == Node.BySnake)
                    {
                        // Both tokens of a matched pair get SetBit, but only the X-side token goes
                        // into the script.
                        Token ins = Y[it.y];
                        ins.commonFlag |= this.m_opts.SetBit;
                        ins = X[it.x];
                        ins.commonFlag |= this.m_opts.SetBit;
                        ses.Add(ins);
                    }
                }

                return ses;
            }
        }

        /// <summary>
        /// Renders a script with '-' before deleted and '+' before added tokens, plus their spacing
        /// and line breaks.
        /// </summary>
        public static string SES2String(List<Token> ses)
        {
            StringBuilder build = new StringBuilder();
            foreach (Token ins in ses)
            {
                if (ins.isDeleted)
                {
                    build.Append('-');
                }
                else if (ins.isAdded)
                {
                    build.Append('+');
                }

                if (ins.tokenType == Token.Word || ins.tokenType == Token.Number)
                {
                    build.Append(ins.str);
                }
                else if (!ins.chr.Equals('\0'))
                {
                    build.Append(ins.chr);
                }
                if (ins.isSpaced) build.Append(' ');
                if (ins.carryReturn) build.Append('\n');
            }
            return build.ToString();
        }
    }
}
