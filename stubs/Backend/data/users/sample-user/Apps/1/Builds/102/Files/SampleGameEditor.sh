#!/bin/bash
echo "Sample Editor 1.1.0.102 started with: $@"
sleep 5
echo "Sample Editor exiting"
