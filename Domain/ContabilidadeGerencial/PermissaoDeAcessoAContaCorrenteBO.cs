namespace Domain.ContabilidadeGerencial
{
	public class PermissaoDeAcessoAContaCorrenteBO : BasicBO
	{
		
		private int _idContaCorrente;
		
		private int _idUsuario;
		
		public PermissaoDeAcessoAContaCorrenteBO()
		{
		}
		
		public int IdContaCorrente
		{
			get
			{
				return _idContaCorrente;
			}
			set
			{
				if ((_idContaCorrente != value))
				{
					this._idContaCorrente = value;
					this.OnPropertyChanged(PropertyNames.IdContaCorrente);
				}
			}
		}
		
		public int IdUsuario
		{
			get
			{
				return _idUsuario;
			}
			set
			{
				if ((_idUsuario != value))
				{
					this._idUsuario = value;
					this.OnPropertyChanged(PropertyNames.IdUsuario);
				}
			}
		}
	}
}
