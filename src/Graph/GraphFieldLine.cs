using System.Collections.Generic;
using garnoTra.BLL;

namespace garnoTra.Graph
{
    /// <summary>
    /// One sample of a curve: the record's AbstractTime in seconds and the field's value.
    /// </summary>
    internal struct GraphValue
    {
        public float Time;
        public float Value;
    }

    /// <summary>
    /// The curve of one document field, drawn against the ruler that its RulerName selects.
    /// </summary>
    internal class GraphFieldLine
    {
        private DocField m_Field;
        private Ruler m_Ruler;
        private List<GraphValue> m_Values = new List<GraphValue>();

        public GraphFieldLine(DocField oField, Ruler oRuler)
        {
            m_Field = oField;
            m_Ruler = oRuler;
        }

        public DocField Field
        {
            get { return m_Field; }
        }

        public Ruler Ruler
        {
            get { return m_Ruler; }
        }

        public List<GraphValue> Values
        {
            get { return m_Values; }
        }

        public void Append(float fValue, float fTime)
        {
            GraphValue oValue;
            oValue.Time = fTime;
            oValue.Value = fValue;
            m_Values.Add(oValue);
        }

        public void Reset()
        {
            m_Values.Clear();
        }
    }
}
