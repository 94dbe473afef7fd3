/*
 * Keeps one shared registry of line-terminator providers, filled in a fixed order by the
 * constructor. Geometry and providers are looked up by TerminatorName, taking the first match in
 * registration order. An unknown name yields null. The static gallery resolves a fixed list of
 * start/end name pairs against the shared instance each time it is read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using MineTro.Gui.LinkLines.Terminators;
using System.Windows;

namespace MineTro.Gui.LinkLines
{
    public class LineTerminatorManager
    {
        /// <summary>
        /// Returns the singleton's live list, not a copy, so providers added or removed through it
        /// change what later lookups find.
        /// </summary>
        public static List<ILineTerminatorProvider> TerminatorProviders
        {
            get { return Instance.providers; }
        }

        private List<ILineTerminatorProvider> providers = new List<ILineTerminatorProvider>();

        /// <summary>
        /// Both static properties read through this instance. An instance built with the public
        /// constructor gets its own separate list, which these properties never see.
        /// </summary>
        public static LineTerminatorManager Instance = new LineTerminatorManager();
        /// <summary>
        /// Every read builds a new array of 11 pairs and does 22 name lookups. Pair objects
        /// therefore differ between reads, while the providers inside them are the same registered
        /// instances. A pair member is null when no provider carries the requested name.
        /// </summary>
        public static TerminatorPair[] TermiantorGallery
        {
            get
            {
                TerminatorPair[] result = new TerminatorPair[] {
                    new TerminatorPair 
                    {
                        // Names are resolved against the shared Instance, so the gallery reflects
                        // any changes made to its provider list.
                        StartTerminator = Instance.FindTerminatorProvider("NoTerminator"),
                        EndTerminator = Instance.FindTerminatorProvider("NoTerminator")
                    },
                    new TerminatorPair 
                    {
                        StartTerminator = Instance.FindTerminatorProvider("NoTerminator"),
                        EndTerminator = Instance.FindTerminatorProvider("Terminator8")
                    },
                    new TerminatorPair 
                    {
                        StartTerminator = Instance.FindTerminatorProvider("Terminator8"),
                        EndTerminator = Instance.FindTerminatorProvider("NoTerminator")
                    },
                    new TerminatorPair 
                    {
                        StartTerminator = Instance.FindTerminatorProvider("Terminator8"),
                        EndTerminator = Instance.FindTerminatorProvider("Terminator8")
                    },
                    new TerminatorPair 
                    {
                        StartTerminator = Instance.FindTerminatorProvider("NoTerminator"),
                        EndTerminator = Instance.FindTerminatorProvider("Terminator7")
                    },
                    new TerminatorPair 
                    {
                        StartTerminator = Instance.FindTerminatorProvider("Terminator7"),
                        EndTerminator = Instance.FindTerminatorProvider("NoTerminator")
                    },
                    new TerminatorPair 
                    {
                        StartTerminator = Instance.FindTerminatorProvider("Terminator7"),
                        EndTerminator = Instance.FindTerminatorProvider("Terminator7")
                    },
                    new TerminatorPair 
                    {
                        StartTerminator = Instance.FindTerminatorProvider("Terminator10"),
                        EndTerminator = Instance.FindTerminatorProvider("Terminator7")
                    },
                    new TerminatorPair 
                    {
                        StartTerminator = Instance.FindTerminatorProvider("Terminator9"),
                        EndTerminator = Instance.FindTerminatorProvider("Terminator7")
                    },
                    new TerminatorPair 
                    {
                        StartTerminator = Instance.FindTerminatorProvider("Terminator10"),
                        EndTerminator = Instance.FindTerminatorProvider("Terminator10")
                    },
                    new TerminatorPair 
                    {
                        StartTerminator = Instance.FindTerminatorProvider("Terminator9"),
                        EndTerminator = Instance.FindTerminatorProvider("Terminator9")
                    },
                };
                return result;
            }
        }
        public LineTerminatorManager()
        {
            // Registration order is lookup order: if two providers report the same TerminatorName,
            // the one added earlier is always the one found. Several classes are registered twice,
            // once with true and once with false; CircleTerminator, for one, reports a different
            // name for each flag.
            providers.Add(new NoTerminator());
            providers.Add(new FlaggedTerminatorOne(true));
            providers.Add(new FlaggedTerminatorOne(false));
            providers.Add(new FlaggedTerminatorTwo(true));
            providers.Add(new FlaggedTerminatorTwo(false));
            providers.Add(new FlaggedTerminatorThree(true));
            providers.Add(new FlaggedTerminatorThree(false));
            providers.Add(new Terminator7_8(true));
            providers.Add(new Terminator7_8(false));
            providers.Add(new Terminator9_10(true));
            providers.Add(new Terminator9_10(false));
            providers.Add(new Terminator11());
            providers.Add(new Terminator12());
            providers.Add(new Terminator13());
            providers.Add(new Terminator14());
            providers.Add(new Terminator15());
            providers.Add(new Terminator16());
            providers.Add(new Terminator17());
            providers.Add(new Terminator18());
            providers.Add(new Terminator19());
            providers.Add(new Terminator20());
            providers.Add(new Terminator21());
            providers.Add(new Terminator22());
            providers.Add(new Terminator23());
            providers.Add(new Terminator24());
            providers.Add(new Terminator25());
            providers.Add(new Terminator26());
            providers.Add(new CircleTerminator(true));
            providers.Add(new CircleTerminator(false));
            providers.Add(new Terminator29());
            providers.Add(new Terminator30());
        }

        /// <summary>
        /// Does a linear search of the list on every call and delegates geometry creation to the
        /// first provider whose name matches.
        /// </summary>
        internal Geometry CreateTerminatorByName(string name, double scale, out Point connectPoint)
        {
            var p = (from provider in providers
                     where provider.TerminatorName == name
                     select provider).FirstOrDefault();
            if (p == null)
            {
                // The out parameter must be assigned on every path, so an unknown name gives (0,
                // 0) together with a null geometry. Callers must check for null before using the
                // result.
                connectPoint = new Point();
                return null;
            }

            return p.CreateTerminator(scale, out connectPoint);
        }
        /// <summary>
        /// Runs the same first-match query as CreateTerminatorByName but returns the provider
        /// itself, or null when the name is not registered.
        /// </summary>
        internal ILineTerminatorProvider FindTerminatorProvider(string name)
        {
            return (from provider in providers
                                              where provider.TerminatorName == name
                                              select provider).FirstOrDefault();
        }
    }
    /// <summary>
    /// Plain mutable holder for the providers at the two ends of a line. Either end may be null
    /// when a gallery lookup found no match.
    /// </summary>
    public class TerminatorPair
    {
        private ILineTerminatorProvider startTerminator;

        public ILineTerminatorProvider StartTerminator
        {
            get { return startTerminator; }
            set { startTerminator = value; }
        }

        private ILineTerminatorProvider endTerminator;

        public ILineTerminatorProvider EndTerminator
        {
            get { return endTerminator; }
            set { endTerminator = value; }
        }
    }
}
