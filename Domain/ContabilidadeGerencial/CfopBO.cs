namespace Domain.ContabilidadeGerencial
{
	public class CfopBO : BasicBO
	{
		
		private string _nome;
		
		private bool _foraDoEstado;
		
		private bool _utilizavelEmNFSe;
		
		private bool _utilizavelEmCTe;
		
		private bool _creditoIcms;
		
		private bool _creditoIcmsST;
		
		private bool _creditoIpi;
		
		private string _natureza;
		
		public CfopBO()
		{
		}
		
		public string Nome
		{
			get
			{
				return _nome;
			}
			set
			{
				if ((_nome != value))
				{
					this._nome = value;
					this.OnPropertyChanged(PropertyNames.Nome);
				}
			}
		}
		
		public bool ForaDoEstado
		{
			get
			{
				return _foraDoEstado;
			}
			set
			{
				if ((_foraDoEstado != value))
				{
					this._foraDoEstado = value;
					this.OnPropertyChanged(PropertyNames.ForaDoEstado);
				}
			}
		}
		
		public bool UtilizavelEmNFSe
		{
			get
			{
				return _utilizavelEmNFSe;
			}
			set
			{
				if ((_utilizavelEmNFSe != value))
				{
					this._utilizavelEmNFSe = value;
					this.OnPropertyChanged(PropertyNames.UtilizavelEmNFSe);
				}
			}
		}
		
		public bool UtilizavelEmCTe
		{
			get
			{
				return _utilizavelEmCTe;
			}
			set
			{
				if ((_utilizavelEmCTe != value))
				{
					this._utilizavelEmCTe = value;
					this.OnPropertyChanged(PropertyNames.UtilizavelEmCTe);
				}
			}
		}
		
		public bool CreditoIcms
		{
			get
			{
				return _creditoIcms;
			}
			set
			{
				if ((_creditoIcms != value))
				{
					this._creditoIcms = value;
					this.OnPropertyChanged(PropertyNames.CreditoIcms);
				}
			}
		}
		
		public bool CreditoIcmsST
		{
			get
			{
				return _creditoIcmsST;
			}
			set
			{
				if ((_creditoIcmsST != value))
				{
					this._creditoIcmsST = value;
					this.OnPropertyChanged(PropertyNames.CreditoIcmsST);
				}
			}
		}
		
		public bool CreditoIpi
		{
			get
			{
				return _creditoIpi;
			}
			set
			{
				if ((_creditoIpi != value))
				{
					this._creditoIpi = value;
					this.OnPropertyChanged(PropertyNames.CreditoIpi);
				}
			}
		}
		
		public string Natureza
		{
			get
			{
				return _natureza;
			}
			set
			{
				if ((_natureza != value))
				{
					this._natureza = value;
					this.OnPropertyChanged(PropertyNames.Natureza);
				}
			}
		}
	}
}
