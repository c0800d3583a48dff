/*
 * Holds one document variant's stamp id, scale and offsets, its check state and a radio-button
 * flag, filled by the constructor or from a DocumentParam. InitValues snapshots these values after
 * load, and CmpValues compares them on close to set isChanged, so InitValues must run first.
 * EvalName builds a display name from child stamp nodes titled with the document designation and
 * the sheet.
 */
using System;
using System.Windows.Forms;
using RecognizeLib;
using RecognizeCtrls;

namespace RecognizeInterface
{
	public class DocumentTreeNode : CheckedTreeNode
	{
		private int stampId;
		private double stampScale;

		private double stampOffsetX;
		private double stampOffsetY;
		private bool m_isRadioButton;

		public int StampId { get => stampId; set => stampId = value; }
		public double StampScale { get => stampScale; }
		public double StampOffsetX { get => stampOffsetX; }
		public double StampOffsetY { get => stampOffsetY; }
		public bool isRadioButton { get => m_isRadioButton; set => m_isRadioButton = value; }

        protected StateDTN m_state = StateDTN.Unchecked;
        public StateDTN state
        {
            get => m_state;
            set 
            {
                // States ordered after Excluded fall back to Unchecked, and Checked ends true for
                // every state except Unchecked.
                m_state = (value <= StateDTN.Excluded) ? value : StateDTN.Unchecked;
                Checked = !Checked;
                Checked = (m_state == StateDTN.Unchecked) ? false : true;
            }
        }

        public DocumentTreeNode(string text, long _layout, AreaInfo _area, int _stampId, double _stampScale, double _stampOffsetX, double _stampOffsetY, bool _isRadioButton = false)
			: base(text, _layout, _area)
        {
			SetupParams(_stampId, _stampScale, _stampOffsetX, _stampOffsetY, _isRadioButton);
		}

		protected void SetupParams(int _stampId, double _stampScale, double _stampOffsetX, double _stampOffsetY, bool _isRadioButton = false)
		{
			stampId = _stampId;
			stampScale = _stampScale;

			stampOffsetX = _stampOffsetX;
			stampOffsetY = _stampOffsetY;
			m_isRadioButton = _isRadioButton;
		}

		public void SetupParams(DocumentParam _documentParam)
		{
			SetupParams(_documentParam.layoutId, _documentParam.area);
			SetupParams(_documentParam.stampId, _documentParam.stampScale,
                _documentParam.stampOffsetX, _documentParam.stampOffsetY, (_documentParam.parentId > 0));
            // Goes through the state setter, so the stored int is range-checked and Checked is
            // kept in step with it.
            state = (StateDTN)_documentParam.state;
            isRecognized = _documentParam.isRecognized;
            dbId = _documentParam.dbId;
        }

        int i_stampId;
        double i_stampScale;

        double i_stampOffsetX;
        double i_stampOffsetY;
        /// <summary>
        /// Snapshot fields filled by InitValues. Until then they hold default values, so CmpValues
        /// would compare against zeros.
        /// </summary>
        protected StateDTN i_m_state;

        //Методы, выполняющиеся после загрузки документа
        public override void InitValues()
        {
            base.InitValues();

            i_m_state = m_state;
            i_stampId = stampId;
            i_stampScale = stampScale;

            i_stampOffsetX = stampOffsetX;
            i_stampOffsetY = stampOffsetY;
        }

        //Методы, выполняющиеся при закрытии документа
        public override void CmpValues()
        {
            base.CmpValues();

            // The base result is OR-ed in, so a change found by the base comparison is kept even
            // when the stamp values match.
            isChanged = isChanged ||
                (i_m_state != m_state) ||
                (i_stampId != stampId) ||
                (i_stampScale != stampScale) ||
                (i_stampOffsetX != stampOffsetX) ||
                (i_stampOffsetY != stampOffsetY);
        }

        public void UpdateName()
        {
            // Index is zero-based, so the first child gets "Вариант - 1 " with a trailing space.
            Text = "Вариант - " + (Index + 1) + " ";
        }

        public string EvalName()
        {
            string name = null;
            string sheet = null;

            foreach (TreeNode node in Nodes)
            {
                StampTreeNode stampNode = node as StampTreeNode;
                if (stampNode != null)
                {
                    // Until both titles are found, a later stamp with the same title overwrites
                    // the earlier value. The loop stops as soon as both are set.
                    if (stampNode.StampName == "Обозначение документа")
                    {
                        name = stampNode.StampValue;
                    }
                    else if (stampNode.StampName == "Лист")
                    {
                        sheet = stampNode.StampValue;
                    }
                    if (name != null && sheet != null)
                        break;
                }
            }
            return EvalName(name, sheet);
        }

        public static string EvalName(string _name, string _sheet)
        {
            // Example: name "A-01" with sheet "2" gives "A-01 [Лист - 2]". A missing name becomes
            // "...", and a missing sheet adds nothing.
            return (_name == null ? "..." : _name) + (_sheet == null ? string.Empty : " [Лист - " + _sheet + "]");
        }
    }
}
