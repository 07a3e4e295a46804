	/// <summary>
	/// Log levels spaced ten apart, from debug at 0 to fatal at 50, so a higher number means a more
	/// severe message.
	/// </summary>
	public enum LogSeverity {
		debug	=	  0
		,info	=	 10
		,warning	=	 20
		,error	=	 30
		,critical	=	 40
		,fatal	=	 50	
	}
