/*
 * Adds a display style to a data field and extends the field's binary layout: the style's bytes
 * follow the base field's in both Load and Save.
 */
namespace garnoTra.BLL
{
    class DocField:Field
    {
        private FieldStyle m_Style;

        public DocField()
        {
        }
        public DocField(Field oField,FieldStyle oStyle):base(oField)
        {
            m_Style=oStyle;
        }
        public FieldStyle Style
        {
            get
            {
                return m_Style;
            }
            set
            {
                m_Style=value;
            }
        }
        public override void Load(System.IO.BinaryReader oReader, int nVersion)
        {
            base.Load(oReader, nVersion);
            m_Style = new FieldStyle();
            m_Style.Load(oReader, nVersion);

        }
        /// <summary>
        /// m_Style must be set first, because the parameterless constructor leaves it null.
        /// </summary>
        public override void Save(System.IO.BinaryWriter oWriter)
        {
            base.Save(oWriter);
            m_Style.Save(oWriter);
        }
    }
}
