using System;
using System.Collections.Generic;
using System.Linq;

namespace MineTro.Data.Styles.NumberingSequence
{
    public class SequenceProvider
    {
        private static List<SequanceGeneratorInfo> _availableSequenceForBinding;
        public static List<SequanceGeneratorInfo> AvailableSequenceForBinding
        {
            get { return _availableSequenceForBinding; }
            set { _availableSequenceForBinding = value; }
        }
        
        public List<ISequenceGenerator> AvailableSequence { get; private set; }

        public static readonly SequenceProvider Instance = new SequenceProvider();

        private SequenceProvider()
        {
            AvailableSequence = new List<ISequenceGenerator>();
            AvailableSequence.Add(new DecimalSequenceGenerator());
            AvailableSequence.Add(new AlphaSequenceGenerator(true));
            AvailableSequence.Add(new AlphaSequenceGenerator(false));
            AvailableSequence.Add(new AlphabeticSequenceGenerator(true));
            AvailableSequence.Add(new AlphabeticSequenceGenerator(false));

            AvailableSequenceForBinding = new List<SequanceGeneratorInfo>(AvailableSequence.Select(i => new SequanceGeneratorInfo(i)));
        }

        /// <summary>
        /// Gets sequence by name.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <returns></returns>
        public ISequenceGenerator this[string name]
        {
            get
            {
                IEnumerable<ISequenceGenerator> gen = AvailableSequence.Where(i => i.Name == name);
                if (gen.Count() == 0)
                    return DefaultSequence;
                else
                    return gen.First();
            }
        }

        public ISequenceGenerator DefaultSequence
        {
            get { return AvailableSequence[0]; }
        }

    }

    public class SequanceGeneratorInfo
    {
        private ISequenceGenerator _sequenceGenerator;
        public ISequenceGenerator SequenceGenerator
        {
            get { return _sequenceGenerator; }
            set { _sequenceGenerator = value; }
        }

        public SequanceGeneratorInfo(ISequenceGenerator generator)
        {
            SequenceGenerator = generator;
        }

        public override string ToString()
        {
            return SequenceGenerator.DisplayName;
        }
    }
}
