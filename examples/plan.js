{
 "mode": "inner",
 "outLines": [
  [
   {
    "x": -2,
    "y": -2
   },
   {
    "x": 42,
    "y": -2
   },
   {
    "x": 42,
    "y": 82
   },
   {
    "x": -2,
    "y": 82
   }
  ]
 ],
 "inRoomData": [
  {
   "roomType": {
    "name": "客厅"
   },
   "tileScale": 1,
   "pointList": [
    {
     "x": 0,
     "y": 0
    },
    {
     "x": 40,
     "y": 0
    },
    {
     "x": 40,
     "y": 50
    },
    {
     "x": 0,
     "y": 50
    }
   ],
   "outPointList": [
    {
     "x": -2,
     "y": -2
    },
    {
     "x": 42,
     "y": -2
    },
    {
     "x": 42,
     "y": 51
    },
    {
     "x": -2,
     "y": 51
    }
   ],
   "pointFlags": [
    1,
    1,
    1,
    1
   ],
   "furnList": [
    {
     "furnSet": "window",
     "box": [
      12,
      2,
      15
     ],
     "position": {
      "x": 20,
      "y": 0,
      "z": -1
     },
     "scale": {
      "x": 1,
      "y": 1,
      "z": 1
     },
     "rotation": {
      "y": 0
     }
    },
    {
     "furnSet": "door",
     "box": [
      9,
      2,
      21
     ],
     "position": {
      "x": 10,
      "y": 0,
      "z": 51
     },
     "scale": {
      "x": 1,
      "y": 1,
      "z": 1
     },
     "rotation": {
      "y": 0
     }
    },
    {
     "furnSet": "sofa",
     "box": [
      20,
      9,
      8
     ],
     "position": {
      "x": 30,
      "y": 0,
      "z": 25
     },
     "scale": {
      "x": 1,
      "y": 1,
      "z": 1
     },
     "rotation": {
      "y": 0
     }
    },
    {
     "furnSet": "table",
     "box": [
      12,
      7,
      7
     ],
     "position": {
      "x": 18,
      "y": 0,
      "z": 25
     },
     "scale": {
      "x": 1,
      "y": 1,
      "z": 1
     },
     "rotation": {
      "y": 0
     }
    },
    {
     "furnSet": "plant",
     "box": [
      4,
      4,
      10
     ],
     "position": {
      "x": 5,
      "y": 0,
      "z": 45
     },
     "scale": {
      "x": 1,
      "y": 1,
      "z": 1
     },
     "rotation": {
      "y": 0
     }
    },
    {
     "furnSet": "light"
    }
   ],
   "floorTile": {
    "F1": {
     "1E": {
      "contour": [
       {
        "x": 0,
        "y": 0
       },
       {
        "x": 6,
        "y": 0
       },
       {
        "x": 6,
        "y": 6
       },
       {
        "x": 0,
        "y": 6
       }
      ],
      "offsets": [
       {
        "x": 0,
        "y": 0
       },
       {
        "x": 6,
        "y": 0
       },
       {
        "x": 0,
        "y": 6
       }
      ],
      "model": "地砖600"
     },
     "2E": {
      "contour": [
       {
        "x": 0,
        "y": 0
       },
       {
        "x": 6,
        "y": 0
       },
       {
        "x": 6,
        "y": 3
       },
       {
        "x": 0,
        "y": 3
       }
      ],
      "offsets": [
       {
        "x": 12,
        "y": 0,
        "rotation": {
         "center": {
          "x": 15,
          "y": 1.5
         },
         "angle": 1.5708
        }
       }
      ]
     },
     "3E": {
      "contour": [
       {
        "x": 0,
        "y": 0
       },
       {
        "x": 4,
        "y": 0
       },
       {
        "x": 4,
        "y": 6
       },
       {
        "x": 0,
        "y": 6
       }
      ],
      "offsets": [
       [
        {
         "x": 36,
         "y": 0
        },
        {
         "x": 40,
         "y": 0
        },
        {
         "x": 40,
         "y": 6
        },
        {
         "x": 36,
         "y": 6
        }
       ]
      ],
      "isBorder": true
     }
    }
   },
   "wallTile": [
    {
     "wallInfo": {
      "height": 28,
      "index": 0,
      "baseboard": [
       [
        {
         "x": 0,
         "y": 0
        },
        {
         "x": 40,
         "y": 0
        },
        {
         "x": 40,
         "y": 1
        },
        {
         "x": 0,
         "y": 1
        }
       ]
      ],
      "furniture": [
       {
        "furnSet": "window",
        "id": "w1",
        "box": [
         12,
         2,
         15
        ],
        "scale": {
         "x": 1,
         "y": 1,
         "z": 1
        },
        "pos2D": {
         "x": 14,
         "y": 9
        }
       },
       {
        "id": "light"
       }
      ]
     },
     "rawWall": {
      "#blank": {
       "contour": [
        {
         "x": 30,
         "y": 20
        },
        {
         "x": 40,
         "y": 20
        },
        {
         "x": 40,
         "y": 28
        },
        {
         "x": 30,
         "y": 28
        }
       ]
      }
     },
     "W1": {
      "1E": {
       "contour": [
        {
         "x": 0,
         "y": 0
        },
        {
         "x": 3,
         "y": 0
        },
        {
         "x": 3,
         "y": 6
        },
        {
         "x": 0,
         "y": 6
        }
       ],
       "offsets": [
        {
         "x": 0,
         "y": 0
        },
        {
         "x": 3,
         "y": 0
        }
       ],
       "model": "墙砖300"
      },
      "2": {
       "contour": [
        {
         "x": 0,
         "y": 0
        },
        {
         "x": 3,
         "y": 0
        },
        {
         "x": 3,
         "y": 6
        },
        {
         "x": 0,
         "y": 6
        }
       ],
       "offsets": [
        {
         "x": 6,
         "y": 0,
         "rotation": {
          "center": {
           "x": 7.5,
           "y": 3
          },
          "angle": 0.5
         }
        }
       ]
      },
      "3E": {
       "contour": [
        {
         "x": 0,
         "y": 0
        },
        {
         "x": 2,
         "y": 0
        },
        {
         "x": 2,
         "y": 6
        },
        {
         "x": 0,
         "y": 6
        }
       ],
       "offsets": [
        [
         {
          "x": 38,
          "y": 0
         },
         {
          "x": 40,
          "y": 0
         },
         {
          "x": 40,
          "y": 6
         },
         {
          "x": 38,
          "y": 6
         }
        ]
       ],
       "isBorder": true
      }
     }
    },
    {
     "wallInfo": {
      "height": 28,
      "index": 1,
      "baseboard": [],
      "furniture": []
     }
    },
    {
     "wallInfo": {
      "height": 28,
      "index": 2,
      "baseboard": [],
      "furniture": [
       {
        "furnSet": "door",
        "id": "d1",
        "box": [
         9,
         2,
         21
        ],
        "scale": {
         "x": 1,
         "y": 1,
         "z": 1
        },
        "pos2D": {
         "x": 30,
         "y": 0
        }
       }
      ]
     }
    },
    {
     "wallInfo": {
      "height": 28,
      "index": 3,
      "baseboard": [],
      "furniture": []
     }
    }
   ]
  },
  {
   "roomType": {
    "name": "卧室"
   },
   "tileScale": 1,
   "pointList": [
    {
     "x": 0,
     "y": 52
    },
    {
     "x": 40,
     "y": 52
    },
    {
     "x": 40,
     "y": 80
    },
    {
     "x": 0,
     "y": 80
    }
   ],
   "outPointList": [
    {
     "x": -2,
     "y": 51
    },
    {
     "x": 42,
     "y": 51
    },
    {
     "x": 42,
     "y": 82
    },
    {
     "x": -2,
     "y": 82
    }
   ],
   "pointFlags": [
    1,
    1,
    1,
    1
   ],
   "middlePoints": [
    {
     "x": 28,
     "y": 60
    },
    {
     "x": 36,
     "y": 60
    },
    {
     "x": 36,
     "y": 70
    },
    {
     "x": 28,
     "y": 70
    }
   ],
   "furnList": [
    {
     "furnSet": "window",
     "box": [
      15,
      6,
      20
     ],
     "position": {
      "x": 20,
      "y": 0,
      "z": 81
     },
     "scale": {
      "x": 1,
      "y": 1,
      "z": 1
     },
     "rotation": {
      "y": 0
     },
     "feature": "C"
    },
    {
     "furnSet": "cabinet",
     "box": [
      20,
      6,
      22
     ],
     "position": {
      "x": 37,
      "y": 0,
      "z": 66
     },
     "scale": {
      "x": 1,
      "y": 1,
      "z": 1
     },
     "rotation": {
      "y": 0
     }
    },
    {
     "furnSet": "cabinet",
     "box": [
      10,
      8,
      22
     ],
     "position": {
      "x": 5,
      "y": 0,
      "z": 60
     },
     "scale": {
      "x": 1,
      "y": 1,
      "z": 1
     },
     "rotation": {
      "y": 0
     }
    }
   ],
   "floorTile": {
    "F2": {
     "1E": {
      "contour": [
       {
        "x": 0,
        "y": 0
       },
       {
        "x": 6,
        "y": 0
       },
       {
        "x": 6,
        "y": 6
       },
       {
        "x": 0,
        "y": 6
       }
      ],
      "offsets": [
       {
        "x": 0,
        "y": 0
       },
       {
        "x": 6,
        "y": 0
       },
       {
        "x": 0,
        "y": 6
       }
      ],
      "model": "木地板"
     },
     "2E": {
      "contour": [
       {
        "x": 0,
        "y": 0
       },
       {
        "x": 6,
        "y": 0
       },
       {
        "x": 6,
        "y": 3
       },
       {
        "x": 0,
        "y": 3
       }
      ],
      "offsets": [
       {
        "x": 12,
        "y": 0,
        "rotation": {
         "center": {
          "x": 15,
          "y": 1.5
         },
         "angle": 1.5708
        }
       }
      ]
     },
     "3E": {
      "contour": [
       {
        "x": 0,
        "y": 0
       },
       {
        "x": 4,
        "y": 0
       },
       {
        "x": 4,
        "y": 6
       },
       {
        "x": 0,
        "y": 6
       }
      ],
      "offsets": [
       [
        {
         "x": 36,
         "y": 0
        },
        {
         "x": 40,
         "y": 0
        },
        {
         "x": 40,
         "y": 6
        },
        {
         "x": 36,
         "y": 6
        }
       ]
      ],
      "isBorder": true
     }
    }
   },
   "wallTile": [
    {
     "wallInfo": {
      "height": 28,
      "index": 0,
      "baseboard": [],
      "furniture": []
     },
     "rawWall": {
      "#blank": {
       "contour": [
        {
         "x": 30,
         "y": 20
        },
        {
         "x": 40,
         "y": 20
        },
        {
         "x": 40,
         "y": 28
        },
        {
         "x": 30,
         "y": 28
        }
       ]
      }
     },
     "W2": {
      "1E": {
       "contour": [
        {
         "x": 0,
         "y": 0
        },
        {
         "x": 3,
         "y": 0
        },
        {
         "x": 3,
         "y": 6
        },
        {
         "x": 0,
         "y": 6
        }
       ],
       "offsets": [
        {
         "x": 0,
         "y": 0
        },
        {
         "x": 3,
         "y": 0
        }
       ],
       "model": "墙砖200"
      },
      "2": {
       "contour": [
        {
         "x": 0,
         "y": 0
        },
        {
         "x": 3,
         "y": 0
        },
        {
         "x": 3,
         "y": 6
        },
        {
         "x": 0,
         "y": 6
        }
       ],
       "offsets": [
        {
         "x": 6,
         "y": 0,
         "rotation": {
          "center": {
           "x": 7.5,
           "y": 3
          },
          "angle": 0.5
         }
        }
       ]
      },
      "3E": {
       "contour": [
        {
         "x": 0,
         "y": 0
        },
        {
         "x": 2,
         "y": 0
        },
        {
         "x": 2,
         "y": 6
        },
        {
         "x": 0,
         "y": 6
        }
       ],
       "offsets": [
        [
         {
          "x": 38,
          "y": 0
         },
         {
          "x": 40,
          "y": 0
         },
         {
          "x": 40,
          "y": 6
         },
         {
          "x": 38,
          "y": 6
         }
        ]
       ],
       "isBorder": true
      }
     }
    },
    {
     "wallInfo": {
      "height": 28,
      "index": 1,
      "baseboard": [],
      "furniture": []
     }
    },
    {
     "wallInfo": {
      "height": 28,
      "index": 2,
      "baseboard": [],
      "furniture": []
     }
    },
    {
     "wallInfo": {
      "height": 28,
      "index": 3,
      "baseboard": [],
      "furniture": []
     }
    }
   ]
  }
 ],
 "labels": [
  {
   "start": {
    "x": -2,
    "y": -2
   },
   "end": {
    "x": 42,
    "y": -2
   }
  },
  {
   "start": {
    "x": -2,
    "y": -2
   },
   "end": {
    "x": -2,
    "y": 82
   }
  },
  {
   "start": {
    "x": 0,
    "y": 0
   },
   "end": {
    "x": 1,
    "y": 0
   }
  }
 ]
}
