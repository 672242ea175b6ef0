namespace BitMiracle.Quaralix.Pdf.Internal.Objects
{
	/// <summary>
	/// Describes PDF number object. It may be integer or double.
	/// </summary>
	internal abstract class PdfNumberImpl : PdfObjectImpl
	{
        /// <summary>
        /// Shared instance; it must never receive an id, which is why ToIndirect substitutes a new
        /// object for it.
        /// </summary>
        public static readonly PdfNumberImpl Zero = new PdfIntNumberImpl(0);

		public override bool IsNumber
		{
			get { return true; }
		}

		public abstract long IntValue { get; }
		public abstract double RealValue { get; }

		public virtual bool IsParsed
		{
			get { return false; }
		}

		public override PdfObjectImpl ToIndirect(int id, int generation)
		{
			PdfObjectImpl result = this;
			// Making Zero indirect would change its id for every user of the shared instance, so a
			// private copy takes the id instead.
			if (result == Zero)
			{
                // Zero is a static object that can not be changed 
                // so we create new object here
                result = new PdfIntNumberImpl(0);
				return result.ToIndirect(id, generation);
			}

			return base.ToIndirect(id, generation);
		}
	}
}
