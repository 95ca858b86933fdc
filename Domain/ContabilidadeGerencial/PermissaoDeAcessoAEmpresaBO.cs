namespace Domain.ContabilidadeGerencial
{
	public class PermissaoDeAcessoAEmpresaBO : BasicBO
	{
		
		private int _idEmpresa;
		
		private int _idUsuario;
		
		public PermissaoDeAcessoAEmpresaBO()
		{
		}
		
		public int IdEmpresa
		{
			get
			{
				return _idEmpresa;
			}
			set
			{
				if ((_idEmpresa != value))
				{
					this._idEmpresa = value;
					this.OnPropertyChanged(PropertyNames.IdEmpresa);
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
