/*
 * Represents a drawing file in the tree. Construction copies the file to a uniquely named
 * temporary .dwg, and disposal deletes that copy. InitValues and CmpValues pass the load and close
 * events on to the document child nodes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using RecognizeCtrls;
using RecognizeLib;

namespace RecognizeInterface
{
	public class DatabaseTreeNode : RecognizeTreeNode, IDisposable
	{
		public bool Selected { get; set; }
		public readonly string FileName = "";

		string _tempFileName;

		public string tempFileName { get { return _tempFileName; } }
		public Container container;

		private bool disposed = false;

		public DatabaseTreeNode(string text)
			: base(text)
		{
			FileName = text;
			// A new GUID per node keeps copies of the same source file from overwriting each
			// other.
			_tempFileName = Path.Combine(Path.GetTempPath(), String.Format("{0}.dwg", Guid.NewGuid()));
			try
			{
				File.Copy(text, _tempFileName, true);
			}
			catch (Exception e)
			{
				// If the copy fails, only the message is shown, and the node is still built with a
				// temp path that may not exist.
				MessageBox.Show(e.Message);
			}
		}

		~DatabaseTreeNode()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					if(this != null)
						File.Delete(tempFileName);
				}
				catch
				{}
				finally
				{
					// Set in finally so deletion is tried at most once, whether it comes from
					// Dispose or the finalizer.
					disposed = true;
				}
			}
		}

		//Методы, выполняющиеся после загрузки документа
		public override void InitValues()
		{
			foreach (TreeNode node in Nodes)
			{
				if (node is CommonDocumentTreeNode)
				{
					((CommonDocumentTreeNode)node).InitNodes();
				}
			}
		}

		//Методы, выполняющиеся при закрытии документа
		public override void CmpValues()
		{
			areNodesChanged = false;

			bool isChanged;

			foreach (TreeNode node in Nodes)
			{
				if (node is CommonDocumentTreeNode)
				{
					isChanged = ((CommonDocumentTreeNode)node).CmpNodes();
					// Once any child reports a change the flag stays true, but CmpNodes still runs
					// on every remaining child.
					areNodesChanged = areNodesChanged ? true : isChanged;
				}
			}
		}
	}
}
